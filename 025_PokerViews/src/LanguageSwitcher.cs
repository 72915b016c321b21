/*
 * Cycles the Unity Localization selected locale from a button and shows the current language's
 * name on a label. Start waits for localization initialization before touching any locale. If the
 * active asset profile disables language switching, Start forces the "en" locale and deactivates
 * its own GameObject instead. Next walks preferredOrder starting just after the current locale's
 * code and picks the first code present among the available locales. With an empty order, it steps
 * through AvailableLocales by index.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using TMPro;
using Poker.Views;
using Poker.Boundary;

namespace Poker.Views
{
    /// <summary>
    /// UI ボタンから言語を循環切替する。Unity Localization API を直接使用する thin UI wrapper。
    /// シーンに手置きし ButtonOnClick で Next() を呼び出す想定。
    /// </summary>
    public sealed class LanguageSwitcher : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TMP_Text label;

        [Tooltip("循環順。空なら LocalizationSettings の AvailableLocales 順をそのまま使う。")]
        [SerializeField]
        private string[] preferredOrder = { "en", "ja", "zh-Hant", "zh-Hans", "ko" };

        private System.Collections.IEnumerator Start()
        {
            var profile = PokerAssetProfile.LoadActive();
            if (profile != null && !profile.enableLanguageSwitcher)
            {
                // 言語切替を提供しないプロファイルでは英語に固定し、親ごと隠して離脱する。
                yield return LocalizationSettings.InitializationOperation;
                var en = FindLocale("en");
                if (en != null) LocalizationSettings.SelectedLocale = en;
                gameObject.SetActive(false);
                yield break;
            }

            yield return LocalizationSettings.InitializationOperation;
            if (button != null) button.onClick.AddListener(Next);
            UpdateLabel();
        }

        public void Next()
        {
            var locales = LocalizationSettings.AvailableLocales.Locales;
            if (locales == null || locales.Count == 0) return;

            var current = LocalizationSettings.SelectedLocale;
            if (preferredOrder == null || preferredOrder.Length == 0)
            {
                // If the current locale is null or missing from the list, IndexOf gives -1 and the
                // first locale is chosen. Otherwise the index wraps; for example, index 2 of 3
                // goes to 0.
                int currentIdx = current != null ? locales.IndexOf(current) : -1;
                LocalizationSettings.SelectedLocale = locales[(currentIdx + 1) % locales.Count];
                UpdateLabel();
                return;
            }
            // A code not in preferredOrder gives -1, so the search starts at preferredOrder[0].
            // For example, a current "ja" (index 1) starts at "zh-Hant".
            int startIdx = current != null ? IndexInOrder(current.Identifier.Code) : -1;
            int nextIdx = (startIdx + 1) % preferredOrder.Length;

            // prefer order から次に使えるロケールを探す
            for (int i = 0; i < preferredOrder.Length; i++)
            {
                var code = preferredOrder[(nextIdx + i) % preferredOrder.Length];
                var target = FindLocale(code);
                if (target != null)
                {
                    LocalizationSettings.SelectedLocale = target;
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
            var loc = LocalizationSettings.SelectedLocale;
            if (loc == null) { label.text = "Lang"; return; }
            // Codes outside the five listed fall back to showing the raw locale code.
            label.text = loc.Identifier.Code switch
            {
                "en" => "English",
                "ja" => "日本語",
                "zh-Hant" => "繁體中文",
                "zh-Hans" => "简体中文",
                "ko" => "한국어",
                _ => loc.Identifier.Code,
            };
        }
    }
}
