/*
 * Maps each concrete SceneLanguage to a TMP font asset that is assigned in the Inspector. GetFont
 * picks a single font with a switch. ToFontArray returns all five fonts in enum order.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SceneLanguageSettings", menuName = "Launcher/Scene Language Settings")]
public class SceneLanguageSettings : ScriptableObject
{
    [Header("各言語の TMP Font Asset を設定してください")]
    [Tooltip("英語シーンで使用するフォント")]
    public TMPro.TMP_FontAsset EnglishFont;

    [Tooltip("日本語シーンで使用するフォント")]
    public TMPro.TMP_FontAsset JapaneseFont;

    [Tooltip("繁體中文シーンで使用するフォント")]
    public TMPro.TMP_FontAsset TraditionalChineseFont;

    [Tooltip("简体中文シーンで使用するフォント")]
    public TMPro.TMP_FontAsset SimplifiedChineseFont;

    [Tooltip("한국어シーンで使用するフォント")]
    public TMPro.TMP_FontAsset KoreanFont;

    /// <summary>
    /// 指定した言語に対応する TMP_FontAsset を返す。
    /// </summary>
    public TMPro.TMP_FontAsset GetFont(SceneLanguage lang)
    {
        switch (lang)
        {
            case SceneLanguage.English:           return EnglishFont;
            case SceneLanguage.Japanese:          return JapaneseFont;
            case SceneLanguage.TraditionalChinese: return TraditionalChineseFont;
            case SceneLanguage.SimplifiedChinese:  return SimplifiedChineseFont;
            case SceneLanguage.Korean:            return KoreanFont;
            // Auto and any value outside the listed members return null. Auto is not resolved to a
            // language here.
            default:                              return null;
        }
    }

    /// <summary>
    /// The order matches the enum without Auto, so a font's index is (int)lang - 1. For example,
    /// Japanese is 2 and maps to index 1. Slots that were never assigned appear as null entries.
    /// </summary>
    public TMPro.TMP_FontAsset[] ToFontArray()
    {
        return new TMPro.TMP_FontAsset[]
        {
            EnglishFont,
            JapaneseFont,
            TraditionalChineseFont,
            SimplifiedChineseFont,
            KoreanFont,
        };
    }
}

public enum SceneLanguage
{
    /// <summary>
    /// At 0, Auto is the value an uninitialized SceneLanguage field holds.
    /// </summary>
    Auto,
    English,
    Japanese,
    TraditionalChinese,
    SimplifiedChinese,
    Korean,
}
