/*
 * Billiards-namespace button scale-on-click component; all behavior comes from
 * ButtonScaleOnClickBase.
 */
using FenmeLia.Shared.Views;

namespace Billiards.Shell
{
    public sealed class ButtonScaleOnClick : ButtonScaleOnClickBase
    {
    }
}
