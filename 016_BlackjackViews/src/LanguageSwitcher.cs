/*
 * Lets the player cycle through the game's locales with a button and, at startup, selects a locale
 * that matches the operating system's language. Start waits for Localization to initialize before
 * it does anything else. If the active asset profile turns the switcher off, it pins the locale to
 * "en" and hides itself. Otherwise it runs the one-time auto-selection, wires the button to Next
 * and refreshes the label. Next walks preferredOrder, or AvailableLocales when that list is empty.
 * FindLocale resolves every locale code, and UpdateLabel redraws the label after each change.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Blackjack.Views
{
    // ロケール切替。
    //
    // 循環順は preferredOrder で指定する(en → ja → zh-Hant → zh-Hans → ko)。
    // 起動時は OS の systemLanguage から初期ロケールを推定する。Unity の
    // Localization パッケージは既定で AvailableLocales[0](= 通常 en)を
    // SelectedLocale にするため、明示しないと北京/東京でも英語で始まる。
    public sealed class LanguageSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Entries with no matching available locale are skipped by Next rather than treated as
        /// errors.
        /// </summary>
        [Tooltip("循環順。空なら LocalizationSettings の AvailableLocales 順をそのまま使う。")]
        [SerializeField]
        private string[] preferredOrder = new[] { "en", "ja", "zh-Hant", "zh-Hans", "ko" };

        [SerializeField] private Button button;
        [SerializeField] private TMP_Text label;

        /// <summary>
        /// Set before the lookup in EnsureAutoSelect, so a detection that finds no locale is never
        /// retried either.
        /// </summary>
        private bool autoSelectAttempted;

        private IEnumerator Start()
        {
            // ゲーム共通「言語切替OFF」ならボタン登録をせず非表示にして終了。
            var profile = BlackjackAssetProfile.LoadActive();
            if (profile != null && !profile.enableLanguageSwitcher)
            {
                // The disabled path also waits for initialization before touching SelectedLocale.
                // If no "en" locale exists, whatever locale initialization picked is left in
                // place.
                yield return LocalizationSettings.InitializationOperation;
                // 別言語で初期化されていてもプロジェクト既定に固定する。
                var forcedLocale = FindLocale("en");
                if (forcedLocale != null)
                {
                    LocalizationSettings.SelectedLocale = forcedLocale;
                }
                // Deactivating the object also hides the button, and no listener was ever added.
                gameObject.SetActive(false);
                yield break;
            }

            yield return LocalizationSettings.InitializationOperation;

            // This runs before the label update, so the first label already shows the detected
            // locale and not the package default.
            EnsureAutoSelect();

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

            var current = LocalizationSettings.SelectedLocale;

            // 循環順が空なら AvailableLocales の順で次へ進める。
            if (preferredOrder == null || preferredOrder.Length == 0)
            {
                // IndexOf gives -1 for a null or unlisted locale, so (−1 + 1) % Count selects
                // locales[0]. With 3 locales and the current one at index 2, the selection wraps
                // to index 0.
                var pos = current != null ? locales.IndexOf(current) : -1;
                LocalizationSettings.SelectedLocale = locales[(pos + 1) % locales.Count];
                UpdateLabel();
                return;
            }

            var currentCode = current != null ? current.Identifier.Code : null;
            // An unlisted current code gives -1, so the search starts at preferredOrder[0]. With
            // the default order and current "ko" (index 4), idx is (4 + 1) % 5 = 0, which is "en".
            var idx = (IndexInOrder(currentCode) + 1) % preferredOrder.Length;

            // preferredOrder の順で次に存在するロケールを選ぶ。1 周回って見つからなければ何もしない。
            for (var i = 0; i < preferredOrder.Length; i++)
            {
                // Missing locales are stepped over. From "ja" the search tries "zh-Hant" and then
                // "zh-Hans". On the last pass, i = Length − 1 wraps back to the current code, so
                // if it is the only available entry it is simply selected again.
                var target = FindLocale(preferredOrder[(idx + i) % preferredOrder.Length]);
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
            for (var i = 0; i < preferredOrder.Length; i++)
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
            for (var i = 0; i < locales.Count; i++)
            {
                var l = locales[i];
                // Exact, case-sensitive match on Identifier.Code, and the first matching locale
                // wins.
                if (l.Identifier.Code == code)
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// OS の言語設定から初期ロケールを選ぶ。自動選択は一度だけ行う。
        /// </summary>
        private void EnsureAutoSelect()
        {
            if (autoSelectAttempted)
            {
                return;
            }

            autoSelectAttempted = true;
            // If the detected code has no available locale, FindLocale returns null and the
            // package's own default selection stays.
            var preferred = FindLocale(DetectSystemLocaleCode());
            if (preferred != null)
            {
                LocalizationSettings.SelectedLocale = preferred;
            }
        }

        private static string DetectSystemLocaleCode()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Japanese:
                    return "ja";
                case SystemLanguage.Korean:
                    return "ko";
                case SystemLanguage.ChineseTraditional:
                    return "zh-Hant";
                case SystemLanguage.ChineseSimplified:
                    return "zh-Hans";
                // The generic Chinese value is treated as Simplified.
                case SystemLanguage.Chinese:
                    return "zh-Hans";
                case SystemLanguage.English:
                    return "en";
                // Every other system language, including unknown ones, falls back to "en".
                default:
                    return "en";
            }
        }

        private void UpdateLabel()
        {
            if (label == null)
            {
                return;
            }
            var current = LocalizationSettings.SelectedLocale;
            if (current == null)
            {
                // Shown only when no locale is selected at all.
                label.text = "Lang";
                return;
            }
            // ターゲットユーザが「いまなんの言語か」を1秒で判別できるよう、
            // コード(en/JA/ZH/KO)ではなく自言語の表示名で出す。
            label.text = current.Identifier.Code switch
            {
                "en" => "English",
                "ja" => "日本語",
                "zh-Hant" => "繁體中文",
                "zh-Hans" => "简体中文",
                "ko" => "한국어",
                _ => current.Identifier.Code,
            };
        }
    }
}
