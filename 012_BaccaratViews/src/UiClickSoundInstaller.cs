/*
 * At Start, this attaches the shared click sound to every Button under uiRoot or, when uiRoot is
 * unset, to every Button in the scene. Buttons created after Start get no listener. PlayClick
 * reads AudioGate.ShouldPlaySe on every click, so muting takes effect without reinstalling.
 */
using Minigame.Shell.Audio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// scene の全 Button に共有クリック音を仕込む UI 安全網。各 Button の
    /// <c>onClick</c> へ <see cref="AudioSource.PlayOneShot(AudioClip, float)"/> を登録する。
    ///
    /// <para>・mute<c>(AudioGate.ShouldPlaySe=false)</c> のときは再生しない</para>
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public sealed class UiClickSoundInstaller : MonoBehaviour
    {
        [Tooltip("クリック音を PlayOneShot する共有 AudioSource。未設定なら同 GameObject のものを使う。")]
        [SerializeField] private AudioSource source;
        [Tooltip("再生するクリック音 (BJ の button.mp3 等)。")]
        [SerializeField] private AudioClip clickClip;
        [Tooltip("音量。")]
        [SerializeField, Range(0f, 1f)] private float volume = 0.7f;
        [Tooltip("この Transform 配下の Button にだけ仕込む。null なら scene 全体の Button を対象。")]
        [SerializeField] private Transform uiRoot;
        [Tooltip("非アクティブ (pop 前で scale 0 / SetActive(false)) の Button も対象に含める。")]
        [SerializeField] private bool includeInactive = true;

        private void Start()
        {
            if (source == null) source = GetComponent<AudioSource>();
            // Without a source or a clip, no listener is added at all.
            if (source == null || clickClip == null)
            {
                Debug.LogWarning("[UiClickSoundInstaller] source か clickClip 未設定のため無効。", this);
                return;
            }

            // includeInactive also catches buttons that are hidden until they pop in; without it,
            // those buttons would never make a sound.
            var buttons = uiRoot != null
                ? uiRoot.GetComponentsInChildren<Button>(includeInactive)
                : FindObjectsByType<Button>(includeInactive
                    ? FindObjectsInactive.Include
                    : FindObjectsInactive.Exclude, FindObjectsSortMode.None);

            int n = 0;
            foreach (var btn in buttons)
            {
                if (btn == null) continue;
                btn.onClick.AddListener(PlayClick);
                n++;
            }
            Debug.Log($"[UiClickSoundInstaller] installed click SE on {n} button(s).");
        }

        private void PlayClick()
        {
            if (!AudioGate.ShouldPlaySe) return;
            // PlayOneShot lets rapid clicks overlap instead of cutting each other off.
            if (source != null && clickClip != null) source.PlayOneShot(clickClip, volume);
        }
    }
}
