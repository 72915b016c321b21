/*
 * Cycles the selected Unity Localization locale on each button press and shows that locale's name
 * on a label. Start waits for localization to initialize before wiring the button and writing the
 * label. Next follows preferredOrder and skips codes that have no available locale; when that
 * order is empty, it steps through the available-locale list instead.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Billiards.Shell
{
    // ボタンを押すたびに表示言語を順に切り替え、ラベルに現在の言語名を出す。
    public sealed class LanguageSwitcher : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TMP_Text label;

        [Tooltip("循環順。空なら LocalizationSettings の AvailableLocales 順をそのまま使う。")]
        [SerializeField] private string[] preferredOrder = new string[] { "en", "ja", "zh-Hant", "zh-Hans", "ko" };

        private IEnumerator Start()
        {
            yield return LocalizationSettings.InitializationOperation;
            if (button != null) button.onClick.AddListener(Next);
            UpdateLabel();
        }

        public void Next()
        {
            List<Locale> locales = LocalizationSettings.AvailableLocales.Locales;
            if (locales == null || locales.Count == 0) return;

            Locale current = LocalizationSettings.SelectedLocale;
            if (preferredOrder == null || preferredOrder.Length == 0)
            {
                // A current locale that is null or not in the list gives -1, so the step lands on
                // the first locale.
                int index = current != null ? locales.IndexOf(current) : -1;
                LocalizationSettings.SelectedLocale = locales[(index + 1) % locales.Count];
                UpdateLabel();
                return;
            }

            // Starts after the current code. With the default order and 'ja' selected, start is 2,
            // so 'zh-Hant' is tried first. An unknown or null current locale gives start 0.
            int start = ((current != null ? IndexInOrder(current.Identifier.Code) : -1) + 1) % preferredOrder.Length;
            for (int i = 0; i < preferredOrder.Length; i++)
            {
                // Wraps around and tries every code once, with the current one last; if no code
                // has a locale, the selection stays unchanged.
                Locale locale = FindLocale(preferredOrder[(start + i) % preferredOrder.Length]);
                if (locale != null)
                {
                    LocalizationSettings.SelectedLocale = locale;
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

        private static Locale FindLocale(string code)
        {
            foreach (Locale locale in LocalizationSettings.AvailableLocales.Locales)
                if (locale.Identifier.Code == code) return locale;
            return null;
        }

        private void UpdateLabel()
        {
            if (label == null) return;
            Locale locale = LocalizationSettings.SelectedLocale;
            if (locale == null)
            {
                label.text = "Lang";
                return;
            }
            // Codes without a listed name show the raw code.
            label.text = locale.Identifier.Code switch
            {
                "en" => "English",
                "ja" => "日本語",
                "zh-Hant" => "繁體中文",
                "zh-Hans" => "简体中文",
                "ko" => "한국어",
                _ => locale.Identifier.Code,
            };
        }
    }
}
