/*
 * Cycles the game's language with one button and shows the chosen locale's native name. Start
 * waits for Unity Localization to finish initializing, then hooks the button to Next and fills the
 * label. Next walks preferredOrder from just after the current locale and selects the first code
 * that is actually installed. UpdateLabel then refreshes the text.
 */
namespace Mirelix
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Localization;
    using UnityEngine.Localization.Settings;
    using UnityEngine.UI;
    using TMPro;

    /// <summary>Drop-in button that cycles through installed locales.  Shows the LANGUAGE
    /// (English / 日本語 / 繁體中文 / 简体中文 / 한국어) as label text so the player reads it natively.</summary>
    public sealed class LanguageSwitcher : MonoBehaviour
    {
        [SerializeField] private Button    button;
        [SerializeField] private TMP_Text  label;
        [SerializeField] private string[]  preferredOrder = { "en", "ja", "zh-Hant", "zh-Hans", "ko" };

        private IEnumerator Start()
        {
            // Waiting here means AvailableLocales and SelectedLocale are ready before the first
            // click or label update can read them.
            yield return LocalizationSettings.InitializationOperation;
            if (button != null) button.onClick.AddListener(Next);
            UpdateLabel();
        }

        public void Next()
        {
            var available = LocalizationSettings.AvailableLocales.Locales;
            if (available == null || available.Count == 0) return;

            // Find the next preferred locale that's actually installed.
            Locale current = LocalizationSettings.SelectedLocale;
            // Say the current locale is "ja" (index 1): startIdx is 2, so the search tries
            // zh-Hant, zh-Hans, ko, en, then ja. A locale missing from the list gives -1 and
            // starts at "en".
            int startIdx = ((current != null ? IndexInOrder(current.Identifier.Code) : -1) + 1) % preferredOrder.Length;
            for (int i = 0; i < preferredOrder.Length; ++i)
            {
                int idx = (startIdx + i) % preferredOrder.Length;
                var l = FindLocale(preferredOrder[idx]);
                // Codes that are not installed are skipped. If none of the codes are installed,
                // the selection and label stay unchanged.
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
            for (int i = 0; i < preferredOrder.Length; ++i) if (preferredOrder[i] == code) return i;
            return -1;
        }

        private static Locale FindLocale(string code)
        {
            foreach (var l in LocalizationSettings.AvailableLocales.Locales)
                if (l.Identifier.Code == code) return l;
            return null;
        }

        private void UpdateLabel()
        {
            if (label == null) return;
            var l = LocalizationSettings.SelectedLocale;
            if (l == null) { label.text = "Lang"; return; }
            // A locale with no native name listed shows its raw code, and no selection at all
            // shows "Lang".
            label.text = l.Identifier.Code switch
            {
                "en"      => "English",
                "ja"      => "日本語",
                "zh-Hant" => "繁體中文",
                "zh-Hans" => "简体中文",
                "ko"      => "한국어",
                _         => l.Identifier.Code,
            };
        }
    }
}
