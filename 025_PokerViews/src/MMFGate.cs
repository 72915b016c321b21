using FenmeLia.Shared.Views;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// Feedback 有効 / 無効を切り替える薄いゲート。本体は MMFGateBase。
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class MMFGate : MMFGateBase { }
}
