/*
 * Empty sealed subclass giving SimpleCameraShakeBase a concrete type here.
 */
using FenmeLia.Shared.Views;

namespace Blackjack.Views
{
    public sealed class SimpleCameraShake : SimpleCameraShakeBase
    {
    }
}
