/*
 * Supplies the shared badge-text base with the active Blackjack asset profile's language settings,
 * or null when no profile loads.
 */
using FenmeLia.Shared.Views;

namespace Blackjack.Views
{
    public sealed class LocalizedBadgeText : LocalizedBadgeTextBase
    {
        protected override global::SceneLanguageSettings ResolveLanguageSettings()
        {
            var profile = BlackjackAssetProfile.LoadActive();
            return profile != null ? profile.languageSettings : null;
        }
    }
}
