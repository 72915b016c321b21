using System;
using DG.Tweening;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// GameObject extensions
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Calls action after delay seconds; nothing is called if the object is destroyed first.
        /// </summary>
        public static void DelayAction(this GameObject gameObject, float delay, Action action)
        {
            DOVirtual.DelayedCall(delay, () => action()).SetLink(gameObject);
        }
    }
}
