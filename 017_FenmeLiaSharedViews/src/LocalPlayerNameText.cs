/*
 * Shows the local player's name on a TMP_Text, or a localized fallback while the launcher profile
 * is inactive.
 */
using System.Collections;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// ゲーム内の自プレイヤー名 UI。表示時に <see cref="LauncherProfile"/> から名前を取得して反映する。
    /// <para>
    /// enable 時とロケール変化時に <see cref="Apply"/> で再反映する。
    /// enable 時点で <see cref="LauncherProfile.IsActive"/> が false なら、pollTimeout 秒まで
    /// pollInterval 秒ごとに再確認し、取得できなければ fallbackKey のローカライズ文字列を表示する。
    /// </para>
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public sealed class LocalPlayerNameText : MonoBehaviour
    {
        [Tooltip("名前未取得時に表示するローカライズキー (per-game テーブル)。既定 'you'。")]
        [SerializeField] private string fallbackKey = "you";

        [Tooltip("Launcher 名が未取得の間の再確認間隔 (秒)。")]
        [SerializeField] private float pollInterval = 1f;

        [Tooltip("再確認を打ち切るまでの時間 (秒)。")]
        [SerializeField] private float pollTimeout = 10f;

        private TMP_Text label;

        private void Awake() => label = GetComponent<TMP_Text>();

        private void OnEnable()
        {
            Apply();
            // enable 時点で Launcher 名が未取得なら、取得できるまで一定時間再確認する。
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            // The poll only starts when the profile is inactive at enable time. Deactivating the
            // GameObject stops the coroutine, and a later enable starts a fresh one.
            if (!LauncherProfile.IsActive) StartCoroutine(PollForName());
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale _) => Apply();

        private IEnumerator PollForName()
        {
            float elapsed = 0f;
            // elapsed counts waits, not measured time. With pollInterval 1 and pollTimeout 10, the
            // loop waits at most ten times, about 10 seconds of unscaled time. With pollInterval
            // 0, elapsed never grows, so it rechecks every frame until the profile becomes active.
            while (elapsed < pollTimeout && !LauncherProfile.IsActive)
            {
                yield return new WaitForSecondsRealtime(pollInterval);
                elapsed += pollInterval;
            }
            // Runs once after the loop, whether the name arrived or the timeout was reached. In
            // the timeout case the fallback text stays.
            Apply();
        }

        /// <summary>enable 時・再確認終了時・ロケール変化時に表示名を反映する。</summary>
        private void Apply()
        {
            if (label == null) return;
            label.text = LauncherProfile.IsActive
                ? LauncherProfile.PlayerName
                : L10n.T(fallbackKey);
        }
    }
}
