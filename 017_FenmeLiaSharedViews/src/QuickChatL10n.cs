/*
 * Turns a quick-chat key into display text from one shared string table, falling back to the key
 * itself whenever the lookup produces no text.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace FenmeLia.Shared.Views
{
    /// <summary>
    /// クイックチャットの言葉キーを表示文言へ解決する。
    /// ローカライズ文字列テーブル名は全ゲーム共通で "QuickChatStrings"。
    /// エントリのキー（"qc_win_1" 等）はコード側から引く。
    /// </summary>
    public static class QuickChatL10n
    {
        public const string Table = "QuickChatStrings";

        /// <summary>
        /// キーから表示文言を解決する。テーブルが引けない時はキー文字列をそのまま返す。
        /// ローカライズの初期化が済んでいなければ同期で完了を待つ。
        /// </summary>
        public static string T(string key)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;

            try
            {
                // Missing settings, an empty result or any exception all return the key, so a
                // missing entry shows e.g. "qc_win_1" rather than a blank.
                if (!LocalizationSettings.HasSettings) return key;

                var init = LocalizationSettings.InitializationOperation;
                // Blocks the calling frame until localization has finished initializing.
                if (!init.IsDone) init.WaitForCompletion();

                var text = LocalizationSettings.StringDatabase.GetLocalizedString(Table, key);
                return string.IsNullOrEmpty(text) ? key : text;
            }
            catch
            {
                return key;
            }
        }
    }
}
