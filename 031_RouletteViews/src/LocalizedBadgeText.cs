using FenmeLia.Shared.Views;
using UnityEngine;

namespace Roulette.Views
{
    /// <summary>
    /// Bet バッジテキストのローカライズ View（Shared 基底継承版）。
    /// 翻訳対象は <see cref="SceneLanguageSettings"/> に保持。
    /// </summary>
    public sealed class LocalizedBadgeText : LocalizedBadgeTextBase
    {
        /// <summary>
        /// The base reads its translation targets through this override, so leaving the field
        /// unassigned hands it null.
        /// </summary>
        [SerializeField] private SceneLanguageSettings languageSettings;

        protected override SceneLanguageSettings ResolveLanguageSettings() => languageSettings;
    }
}
