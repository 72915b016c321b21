/*
 * Plays a looping clip on the sibling AudioSource and sets its volume to baseVolume times
 * AudioSettings.EffectiveBgm. Awake configures the source, and Start applies the volume and
 * optionally plays. While enabled, OnChanged reapplies the volume so slider and mute changes take
 * effect live. Play does nothing when AudioGate.BgmEnabled is false or no clip is set. Muting does
 * not stop playback; it drives the volume to zero.
 */
using UnityEngine;

namespace Minigame.Shell.Audio
{
    /// <summary>
    /// このシーンの BGM を鳴らす。AudioSource を持つ GameObject にアタッチして clip を指定。
    /// ユーザーの設定（ミュート/音量）と AudioGate を尊重し、設定変更にも追従する。
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public sealed class BgmController : MonoBehaviour
    {
        [Tooltip("このシーンで鳴らす BGM クリップ (ゲーム固有)。未指定なら AudioSource に設定済みの clip を使う。")]
        [SerializeField] private AudioClip clip;
        [Tooltip("Start で自動再生する。")]
        [SerializeField] private bool playOnStart = true;
        [Tooltip("BGM の基準音量 (ユーザー設定前の素の大きさ)。最終 volume = baseVolume * AudioSettings.EffectiveBgm。")]
        [SerializeField, Range(0f, 1f)] private float baseVolume = 1f;

        AudioSource _source;

        void Awake()
        {
            _source = GetComponent<AudioSource>();
            _source.loop = true;
            // Playback is started only through Play, so the AudioGate and clip checks apply.
            _source.playOnAwake = false;
            // With no clip set here, the clip already on the AudioSource is kept.
            if (clip != null) _source.clip = clip;
        }

        void OnEnable()
        {
            AudioSettings.OnChanged += ApplyVolume;
        }

        void OnDisable()
        {
            AudioSettings.OnChanged -= ApplyVolume;
        }

        void Start()
        {
            ApplyVolume();
            if (playOnStart) Play();
        }

        /// <summary>BGM を再生する。AudioGate / ユーザー設定に従う。</summary>
        public void Play()
        {
            // _source is assigned in Awake, and calls made before that do nothing.
            if (_source == null) return;
            if (!AudioGate.BgmEnabled) return;
            if (_source.clip == null) return;
            ApplyVolume();
            // The check stops a repeated Play from restarting the track from the beginning.
            if (!_source.isPlaying) _source.Play();
        }

        /// <summary>BGM を停止する。</summary>
        public void Stop()
        {
            if (_source != null) _source.Stop();
        }

        /// <summary>別の BGM に切り替える (シーン中の演出など)。</summary>
        public void SetClip(AudioClip newClip, bool play = true)
        {
            clip = newClip;
            if (_source != null) _source.clip = newClip;
            if (play) Play();
        }

        void ApplyVolume()
        {
            if (_source == null) return;
            // For example, baseVolume 0.8 with BGM at 0.5 gives 0.4; muted gives 0.
            _source.volume = baseVolume * AudioSettings.EffectiveBgm;
        }
    }
}
