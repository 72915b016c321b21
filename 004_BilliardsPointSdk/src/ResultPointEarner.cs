/*
 * Credits a gain through the scene's PointEarner by starting ResultPointEarn's coroutine on this
 * component, passing along the optional balance callback and match result.
 */
using System;
using PointSDK;
using UnityEngine;

namespace Billiards.PointSdk
{
    public sealed class ResultPointEarner : MonoBehaviour
    {
        public void EarnGain(int gain, Action<long> onBalanceBefore = null, bool? matchWon = null)
        {
            PointEarner earner = FindFirstObjectByType<PointEarner>();
            // With no earner found, only a warning is logged: nothing is credited and
            // onBalanceBefore is not called.
            if (earner == null)
            {
                Debug.LogWarning("[Billiards.PointSdk] PointEarner がシーンに見つかりません (Boot の PointSDKPersistent を確認)。");
                return;
            }

            StartCoroutine(ResultPointEarn.EarnWhenConnected(earner, gain, onBalanceBefore: onBalanceBefore, description: "Billiards net profit", matchWon: matchWon));
        }
    }
}
