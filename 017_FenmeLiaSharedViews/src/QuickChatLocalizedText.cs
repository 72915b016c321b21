/*
 * Keeps a TextMeshPro label showing the localized text for its key, resolving again whenever the
 * selected locale changes while the object is enabled.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using TMPro;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// TMP テキストにローカライズキーを結び、言語切替に追従させる共通補助。
    /// key が空（未設定）の場合は初期文字列のままにして何もしない。
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public sealed class QuickChatLocalizedText : MonoBehaviour
    {
        [Tooltip("QuickChatStrings テーブルのキー。例: 'qc_win_1'")]
        [SerializeField] private string key;

        private TMP_Text label;

        private void Awake()
        {
            label = GetComponent<TMP_Text>();
        }

        /// <summary>
        /// Applying on enable catches a locale change made while disabled; the handler is removed
        /// on disable, so inactive or destroyed labels are not updated.
        /// </summary>
        private void OnEnable()
        {
            Apply();
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        private void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale _)
        {
            Apply();
        }

        /// <summary>表示キーを差し替えて即再解決（コントローラがレイアウト生成時に使う）。</summary>
        public void SetKey(string newKey)
        {
            key = newKey;
            // SetKey can run on a fresh clone whose Awake has not run yet, such as an inactive
            // template copy in the quick-chat popup, so the label is fetched here too.
            if (label == null) label = GetComponent<TMP_Text>();
            Apply();
        }

        private void Apply()
        {
            // An empty key leaves whatever text the label already has.
            if (label == null || string.IsNullOrEmpty(key)) return;
            label.text = QuickChatL10n.T(key);
        }
    }
}
