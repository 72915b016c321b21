/*
 * Cycles the selected UI locale on each button click and shows the locale's native name on a
 * label. Start waits for localization to initialize before wiring the button and drawing the
 * label. Next advances through preferredOrder, skipping codes that have no available locale. When
 * preferredOrder is empty, it steps through the available locales themselves.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization.Settings;
using System.Collections;
using System.Collections.Generic;

namespace Slot.Shell
{
    /// <summary>
    /// ボタンクリックで UI 表示言語を循環切替する。
    /// 提示順は EN → JA → 繁體 → 简体 → KO（Inspector の preferredOrder で変更可）。
    /// </summary>
    public sealed class LanguageSwitcher : MonoBehaviour
    {
        // ignore-root-localize: intentional locale identifier list (supported languages), not a UI display string
        [Tooltip("循環順。空なら LocalizationSettings の AvailableLocales 順をそのまま使う。")]
        [SerializeField] private string[] preferredOrder = new[] { "en", "ja", "zh-Hant", "zh-Hans", "ko" };
        [SerializeField] private Button button;
        [SerializeField] private TMP_Text label;

        private IEnumerator Start()
        {
            // Until this completes, the button has no listener, so earlier clicks do nothing.
            yield return LocalizationSettings.InitializationOperation;

            if (button != null) button.onClick.AddListener(Next);
            UpdateLabel();
        }

        public void Next()
        {
            var locales = LocalizationSettings.AvailableLocales.Locales;
            if (locales == null || locales.Count == 0) return;

            var current = LocalizationSettings.SelectedLocale;
            int curIdx = current != null ? IndexInOrder(current.Identifier.Code) : -1;
            int n = preferredOrder.Length;
            if (n == 0)
            {
                // A current locale missing from the list gives -1, so the selection wraps to the
                // first locale.
                int idx = current != null ? locales.IndexOf(current) : -1;
                LocalizationSettings.SelectedLocale = locales[(idx + 1) % locales.Count];
                UpdateLabel();
                return;
            }
            // Example: with order en, ja, zh-Hant, zh-Hans, ko and current ko (index 4), the
            // search starts at 0 and picks en. A current code not in the list also starts at 0.
            int start = (curIdx + 1) % n;

            // Each entry is tried once. With current en and no ja locale, index 1 is skipped and
            // zh-Hant is chosen. If no entry matches, the selection stays unchanged.
            for (int k = 0; k < n; k++)
            {
                int i = (start + k) % n;
                var l = FindLocale(preferredOrder[i]);
                if (l != null)
                {
                    LocalizationSettings.SelectedLocale = l;
                    UpdateLabel();
                    return;
                }
            }
        }

        private int IndexInOrder(string code)
        {
            for (int i = 0; i < preferredOrder.Length; i++)
                if (preferredOrder[i] == code) return i;
            return -1;
        }

        private static UnityEngine.Localization.Locale FindLocale(string code)
        {
            foreach (var l in LocalizationSettings.AvailableLocales.Locales)
                if (l.Identifier.Code == code) return l;
            return null;
        }

        private void UpdateLabel()
        {
            if (label == null) return;

            var l = LocalizationSettings.SelectedLocale;
            // This placeholder is shown before any locale is selected.
            if (l == null) { label.text = "Lang"; return; }

            label.text = l.Identifier.Code switch
            {
                // ignore-next-line: intentional language codes/self-names (supported languages), not UI display strings
                "en" => "English",
                // ignore-next-line: 言語名は各言語で固定の言語名を意図的に表示（UI文言の多言語化対象外）
                "ja" => "日本語",
                // ignore-next-line: as above
                "zh-Hant" => "繁體中文",
                // ignore-next-line: as above
                "zh-Hans" => "简体中文",
                // ignore-next-line: as above
                "ko" => "한국어",
                // ignore-next-line: fallback shows the raw locale code for unknown/unsupported languages
                _ => l.Identifier.Code
            };
        }
    }
}
