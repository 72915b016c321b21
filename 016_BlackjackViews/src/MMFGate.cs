using FenmeLia.Shared.Views;
using UnityEngine;

namespace Blackjack.Views
{
    /// <summary>
    /// 基底クラス <see cref="MMFGateBase"/> を具象化したゲートコンポーネント。
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class MMFGate : MMFGateBase
    {
    }
}
