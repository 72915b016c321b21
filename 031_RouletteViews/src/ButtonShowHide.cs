/*
 * Exposes ButtonShowHideBase as a sealed Roulette.Views component and adds no members.
 */
using FenmeLia.Shared.Views;

namespace Roulette.Views
{
    public sealed class ButtonShowHide : ButtonShowHideBase
    {
    }
}
