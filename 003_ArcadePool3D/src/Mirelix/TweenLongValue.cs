using System;
using DG.Tweening;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// Counts a shown long value (balance, win) up or down to a new value. The tween lives as long as
    /// the target object.
    /// </summary>
    public class TweenLongValue
    {
        private readonly GameObject target;
        private readonly float minTime;
        private readonly float maxTime;
        private readonly bool unscaledTime;
        private readonly Action<long> onUpdate;
        private long value;
        private DG.Tweening.Tween tween;

        /// <summary>
        /// Shows the start value at once.
        /// </summary>
        public TweenLongValue(GameObject target, long value, float minTime, float maxTime, bool unscaledTime, Action<long> onUpdate)
        {
            this.target = target;
            this.minTime = minTime;
            this.maxTime = maxTime;
            this.unscaledTime = unscaledTime;
            this.onUpdate = onUpdate;
            Set(value);
        }

        /// <summary>
        /// Runs from the shown value to newValue at valuePerSecond, taking minTime to maxTime seconds. A
        /// running tween is replaced, starting from the value it had reached.
        /// </summary>
        public void Tween(long newValue, long valuePerSecond)
        {
            tween?.Kill();
            float time = Mathf.Clamp(Math.Abs(newValue - value) / (float)valuePerSecond, minTime, maxTime);
            tween = DOTween.To(() => value, Set, newValue, time)
                .SetUpdate(unscaledTime)
                .SetLink(target);
        }

        private void Set(long newValue)
        {
            value = newValue;
            onUpdate?.Invoke(value);
        }
    }
}
