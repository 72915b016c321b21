/*
 * Slot-game component that adds nothing to its base class's shared click-scale behaviour.
 */
using FenmeLia.Shared.Views;
using UnityEngine;

namespace Slot.Shell
{
    public sealed class ButtonScaleOnClick : ButtonScaleOnClickBase
    {
    }
}
