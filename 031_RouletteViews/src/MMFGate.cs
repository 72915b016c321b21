using FenmeLia.Shared.Views;
using UnityEngine;

namespace Roulette.Views
{
    // 全 MMFeedbacks よりも前に Awake を通すため実行順を早める。
    // Shared 基底継承（DefaultExecutionOrder(-100) は継承されないため明示）。
    [DefaultExecutionOrder(-100)]
    public sealed class MMFGate : MMFGateBase
    {
    }
}
