using FenmeLia.Shared.Views;

namespace Poker.Views
{
    /// <summary>
    /// localized string を表示する TMP_Text の thin shim。
    /// 解決パスの正本は <see cref="LocalizedBadgeTextBase"/>（FenmeLia.Shared.Views）。
    /// 言語設定はアクティブな PokerAssetProfile の languageSettings から取得する。
    /// </summary>
    public sealed class LocalizedBadgeText : LocalizedBadgeTextBase
    {
        /// <summary>
        /// A null return is passed to the base class when no active profile exists.
        /// </summary>
        protected override SceneLanguageSettings ResolveLanguageSettings()
        {
            var profile = PokerAssetProfile.LoadActive();
            return profile != null ? profile.languageSettings : null;
        }
    }
}
