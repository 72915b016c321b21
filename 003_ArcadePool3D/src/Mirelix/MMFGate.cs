/*
 * Concrete MMFGateBase component, ordered to run before default-order scripts.
 */
using FenmeLia.Shared.Views;
using UnityEngine;

namespace Mirelix
{
    [DefaultExecutionOrder(-100)]
    public sealed class MMFGate : MMFGateBase
    {
    }
}
