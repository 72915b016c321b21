/*
 * Slot-game badge text that hands its base class the language settings asset assigned in the
 * Inspector; if the field is unassigned, it returns null.
 */
using FenmeLia.Shared.Views;
using UnityEngine;

namespace Slot.Shell
{
    /// <summary>
    /// スロットゲーム側の薄ラッパー。見た目処理は共通基底を使う。
    /// ゲーム固有の言語設定資産だけをここで解決する。
    /// </summary>
    public sealed class LocalizedBadgeText : LocalizedBadgeTextBase
    {
        [SerializeField] private SceneLanguageSettings languageSettings;

        protected override SceneLanguageSettings ResolveLanguageSettings()
        {
            return languageSettings;
        }
    }
}
