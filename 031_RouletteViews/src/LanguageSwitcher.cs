/*
 * Cycles the selected Unity Localization locale each time the button is clicked and shows the
 * chosen language on a label. Start waits for localization to initialise before it hooks the
 * button and draws the first label, so no click can act before locales exist. Next walks
 * preferredOrder from the current locale and skips codes that are not available, and UpdateLabel
 * maps the selected code to a native-language name.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Roulette.Views
{
    /// <summary>
    /// ボタンで言語を切り替えるゲーム側 View。
    /// クリックごとに次のロケールへ進み（末尾で先頭に戻る）、ボタン表示を更新する。
    /// </summary>
    public sealed class LanguageSwitcher : MonoBehaviour
    {
        [Tooltip("循環順。空なら LocalizationSettings の AvailableLocales 順をそのまま使う。")]
        [SerializeField] private string[] preferredOrder = { "en", "ja", "zh-Hant", "zh-Hans", "ko" };
        [SerializeField] private Button button;
        [SerializeField] private TMP_Text label;

        private IEnumerator Start()
        {
            yield return LocalizationSettings.InitializationOperation;
            if (button != null)
            {
                button.onClick.AddListener(Next);
            }
            UpdateLabel();
        }

        public void Next()
        {
            var locales = LocalizationSettings.AvailableLocales.Locales;
            if (locales == null || locales.Count == 0)
            {
                return;
            }

            // 現在 locale の preferredOrder 上の位置を探し、次の要素を選ぶ。
            // preferredOrder に含まれない locale に着いていた場合は先頭から。
            var cur = LocalizationSettings.SelectedLocale;
            // With no preferred order, the available-locale list itself is cycled; a missing or
            // unlisted current locale gives index -1, so the first locale is chosen.
            if (preferredOrder == null || preferredOrder.Length == 0)
            {
                int localeIndex = cur != null ? locales.IndexOf(cur) : -1;
                LocalizationSettings.SelectedLocale = locales[(localeIndex + 1) % locales.Count];
                UpdateLabel();
                return;
            }
            // With the default order, a current locale of "ja" is index 1, so next is 2
            // ("zh-Hant"). A current locale that is not in the order also gives -1, so the cycle
            // starts at "en".
            int currentIndex = cur != null ? IndexInOrder(cur.Identifier.Code) : -1;
            int next = (currentIndex + 1) % preferredOrder.Length;

            // preferredOrder[next] が利用可能ロケールに存在しない場合は次に進む
            for (int i = 0; i < preferredOrder.Length; i++)
            {
                // Wraps around the order at most once. Starting from zh-Hant, it tries zh-Hans,
                // ko, en and ja in turn, and it leaves both the selection and the label unchanged
                // when none of them is available.
                int tryIndex = (next + i) % preferredOrder.Length;
                var locale = FindLocale(preferredOrder[tryIndex]);
                if (locale != null)
                {
                    LocalizationSettings.SelectedLocale = locale;
                    UpdateLabel();
                    return;
                }
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against the locale code and returns -1 when the code
        /// is absent.
        /// </summary>
        private int IndexInOrder(string code)
        {
            for (int i = 0; i < preferredOrder.Length; i++)
            {
                if (preferredOrder[i] == code)
                {
                    return i;
                }
            }
            return -1;
        }

        private static Locale FindLocale(string code)
        {
            var locales = LocalizationSettings.AvailableLocales.Locales;
            foreach (var l in locales)
            {
                if (l.Identifier.Code == code)
                {
                    return l;
                }
            }
            return null;
        }

        private void UpdateLabel()
        {
            if (label == null)
            {
                return;
            }
            var cur = LocalizationSettings.SelectedLocale;
            if (cur == null)
            {
                label.text = "Lang";
                return;
            }
            switch (cur.Identifier.Code)
            {
                case "en": label.text = "English"; break;
                case "ja": label.text = "日本語"; break;
                case "zh-Hant": label.text = "繁體中文"; break;
                case "zh-Hans": label.text = "简体中文"; break;
                case "ko": label.text = "한국어"; break;
                // Codes without a fixed name show the raw code, for example "fr".
                default: label.text = cur.Identifier.Code; break;
            }
        }
    }
}
