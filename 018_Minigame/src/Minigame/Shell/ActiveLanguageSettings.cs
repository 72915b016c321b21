/*
 * Holds the SceneLanguageSettings asset registered by the game and picks a TMP font from it for
 * the locale currently selected in Unity Localization. Set replaces the stored asset only when
 * given a non-null value, so a registered asset can't be cleared through it.
 * GetFontForCurrentLocale returns null until something is registered or while no locale is
 * selected. Otherwise it maps the locale code to a SceneLanguage and asks the stored asset for the
 * matching font.
 */
#nullable enable
using UnityEngine.Localization.Settings;

namespace Minigame.Shell
{
    /// <summary>
    /// 現在アクティブなゲームの言語・フォント解決を一元管理する静的クラス。
    /// ゲーム側が Set() を呼ぶことで登録し、フォント切替時に参照される。
    /// </summary>
    public static class ActiveLanguageSettings
    {
        /// <summary>現在アクティブな SceneLanguageSettings。未設定の場合は null。</summary>
        public static global::SceneLanguageSettings? Current => _current;
        private static global::SceneLanguageSettings? _current;

        /// <summary>
        /// アクティブな SceneLanguageSettings を登録する。
        /// </summary>
        /// <param name="settings">登録するアセット（null の場合は何もしない）。</param>
        public static void Set(global::SceneLanguageSettings? settings)
        {
            if (settings != null)
            {
                _current = settings;
            }
        }

        /// <summary>
        /// 現在の選択ロケールに対応する TMP_FontAsset を返す。
        /// SceneLanguageSettings が未登録 or ロケールが不明な場合は null。
        /// </summary>
        public static TMPro.TMP_FontAsset? GetFontForCurrentLocale()
        {
            if (_current == null)
            {
                return null;
            }

            var locale = LocalizationSettings.SelectedLocale;
            if (locale == null)
            {
                return null;
            }

            // Only exact codes match 'ja', 'zh-Hant', 'zh-Hans' and 'ko'. Any other code falls
            // back to English, including region forms such as 'ja-JP' or 'zh-TW'.
            var sceneLang = locale.Identifier.Code switch
            {
                "ja"      => global::SceneLanguage.Japanese,
                "zh-Hant" => global::SceneLanguage.TraditionalChinese,
                "zh-Hans" => global::SceneLanguage.SimplifiedChinese,
                "ko"      => global::SceneLanguage.Korean,
                _         => global::SceneLanguage.English,
            };

            return _current.GetFont(sceneLang);
        }
    }
}
