/*
 * Badge text component whose language-settings hook always returns null to its base.
 */
using FenmeLia.Shared.Views;

namespace Billiards.Shell
{
    public sealed class LocalizedBadgeText : LocalizedBadgeTextBase
    {
        protected override SceneLanguageSettings ResolveLanguageSettings() => null;
    }
}
