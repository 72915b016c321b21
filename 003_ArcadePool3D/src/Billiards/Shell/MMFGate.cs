/*
 * Shared MMF gate component set to run before default-order scripts.
 */
using FenmeLia.Shared.Views;
using UnityEngine;

namespace Billiards.Shell
{
    [DefaultExecutionOrder(-100)]
    public sealed class MMFGate : MMFGateBase
    {
    }
}
