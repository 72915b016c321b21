/*
 * Looks up shared UI strings in the string table named by the active GameIdentity. It falls back
 * to the key itself when there is no table, when the lookup returns empty, or when the lookup
 * throws.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using Minigame.Shell;

/// <summary>
/// 共通UI文言のローカライズ取得。Active ゲームの localizationTable からキーの文言を取得する。
/// テーブルが未設定、または取得に失敗した場合はキーそのものを返す。
/// </summary>
public static class L10n
{
    private static string Table
    {
        get
        {
            GameIdentity g = GameIdentity.Active;
            return g != null && !string.IsNullOrEmpty(g.localizationTable) ? g.localizationTable : "";
        }
    }

    /// <summary>アクティブゲームの localizationTable からキーの文言を返す（無い場合はキーを返す）。</summary>
    public static string T(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string table = Table;
        if (string.IsNullOrEmpty(table)) return key;
        try
        {
            string v = LocalizationSettings.StringDatabase.GetLocalizedString(table, key);
            return string.IsNullOrEmpty(v) ? key : v;
        }
        catch
        {
            // Any exception from the Localization lookup also falls back to the key, so the raw
            // key is shown instead of the call failing.
            return key;
        }
    }
}
