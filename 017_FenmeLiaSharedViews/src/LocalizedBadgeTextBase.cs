/*
 * Keeps a TMP_Text showing the translation of a serialized key and reapplies it on enable and
 * whenever the selected locale changes. When enabled, it can also swap to a locale-specific font.
 * Derived classes only supply the SceneLanguageSettings used to seed ActiveLanguageSettings when
 * nothing is set yet. SetKey changes the key at runtime and retranslates at once.
 */
using Minigame.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace FenmeLia.Shared.Views
{
    [RequireComponent(typeof(TMP_Text))]
    public abstract class LocalizedBadgeTextBase : MonoBehaviour
    {
        [UnityEngine.Tooltip("ローカライズ table の key。例: 'win', 'bust', 'start'。")]
        [SerializeField] protected string key;

        [UnityEngine.Tooltip("font swap を有効化するか。**デフォルト false (フォント/スタイルを保持)**。true にすると locale に応じた CJK font に切り替えるが、prefab で意図的に設定された material preset が変わる可能性あり。")]
        [SerializeField] protected bool enableFontSwap;

        private TMP_Text label;

        /// <summary>派生型が ActiveLanguageSettings を feed する SceneLanguageSettings を返す。</summary>
        protected abstract SceneLanguageSettings ResolveLanguageSettings();

        protected virtual void Awake()
        {
            label = GetComponent<TMP_Text>();
        }

        protected virtual void OnEnable()
        {
            ApplyLocalizedText();
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        }

        protected virtual void OnDisable()
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale _)
        {
            ApplyLocalizedText();
        }

        private void ApplyLocalizedText()
        {
            if (label == null) return;
            // An empty key leaves whatever text the prefab already has.
            if (string.IsNullOrEmpty(key)) return;

            // The font is swapped before the text is set, so the new string is laid out with the
            // locale's font.
            if (enableFontSwap)
            {
                var localFont = ResolveFontForCurrentLocale();
                if (localFont != null && localFont != label.font)
                {
                    TMPFontSwapHelper.SwapFontPreservingPreset(label, localFont);
                }
            }

            var translatedText = L10n.T(key);
            // An empty translation keeps the previous text rather than blanking the label.
            if (!string.IsNullOrEmpty(translatedText))
            {
                label.text = translatedText;
            }
        }

        private TMPro.TMP_FontAsset ResolveFontForCurrentLocale()
        {
            // Seeding happens only while no settings are active. The first badge to get here
            // decides the settings for all later lookups.
            if (ActiveLanguageSettings.Current == null)
            {
                var sls = ResolveLanguageSettings();
                if (sls != null) ActiveLanguageSettings.Set(sls);
            }
            return ActiveLanguageSettings.GetFontForCurrentLocale();
        }

        /// <summary>動的にキーを切り替えて再翻訳する。</summary>
        public void SetKey(string newKey)
        {
            key = newKey;
            // SetKey can run before Awake, for example on an object that has not been activated
            // yet, so the label is fetched here if needed.
            if (label == null) label = GetComponent<TMP_Text>();
            ApplyLocalizedText();
        }
    }
}
