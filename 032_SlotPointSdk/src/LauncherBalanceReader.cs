/*
 * Reads the Launcher point balance and passes it to a callback, which may fire after ReadBalance
 * returns when a refresh is needed.
 */
using System;
using PointSDK;
using UnityEngine;

namespace Slot.PointSdk
{
    /// <summary>
    /// Launcher のポイント残高を取得するリーダー。
    ///
    /// 未接続なら -1 を返す。キャッシュ値（LastKnownBalance）があればそれを返し、
    /// 無ければ RefreshBalance の応答を返す。
    /// </summary>
    public sealed class LauncherBalanceReader : MonoBehaviour
    {
        public void ReadBalance(Action<long> onResult)
        {
            var sdk = FindFirstObjectByType<PointSDKBase>();
            if (sdk == null || !sdk.IsConnected)
            {
                onResult?.Invoke(-1);
                return;
            }

            // Only negative cached values are skipped, so a cached balance of zero is returned
            // as-is.
            if (sdk.LastKnownBalance >= 0)
            {
                onResult?.Invoke(sdk.LastKnownBalance);
                return;
            }

            // The refreshed value is forwarded unchanged, without the -1 substitution used above.
            sdk.RefreshBalance(b => onResult?.Invoke(b));
        }
    }
}
