using UnityEngine;

namespace PointSDK
{
    /// <summary>
    /// Handles spending (consuming) points from the Launcher.
    /// Use this for in-game purchases, potions, continues, etc.
    /// </summary>
    public class PointConsumer : PointSDKBase
    {
        [Header("Consumer Settings")]
        [SerializeField] private string shopIdentifier = "OutGame";

        /// <summary>
        /// Spends points from the user's balance.
        /// Result is returned via callback: (bool success, long newBalance).
        /// If spending fails, success=false and newBalance is -1.
        /// </summary>
        public void SpendPoints(long amount, string description, System.Action<bool, long> onComplete = null)
        {
            // Zero and negative amounts are refused before any launcher call and report -1 as the
            // balance.
            if (amount <= 0)
            {
                Debug.LogWarning("[PointConsumer] Amount must be positive.");
                onComplete?.Invoke(false, -1);
                return;
            }

            if (!IsConnected)
            {
                Debug.LogWarning("[PointConsumer] Not connected to launcher. Points not spent.");
                onComplete?.Invoke(false, -1);
                return;
            }

            // The callback runs from ProcessCallbacks in the base Update, on the main thread, so
            // UI and events may be touched here.
            client.UsePoints(amount, shopIdentifier, description, (response) =>
            {
                if (response.success)
                {
                    // The cache and the balance event only move on success; a failed spend leaves
                    // the last balance in place.
                    LastKnownBalance = response.newBalance;
                    RaiseBalanceChanged(response.newBalance);
                    Debug.Log($"[PointConsumer] Spent {amount} points. New balance: {response.newBalance}");
                }
                else
                {
                    Debug.LogWarning($"[PointConsumer] Failed to spend points: {response.error}");
                }

                onComplete?.Invoke(response.success, response.success ? response.newBalance : -1);
            });
        }

        /// <summary>
        /// Check if the last known balance is sufficient.
        /// Note: This uses cached data. Call RefreshBalance() first for accurate results.
        /// </summary>
        public bool CanAfford(long amount)
        {
            // LastKnownBalance is -1 before any fetch, so this is false for every positive amount
            // until a balance arrives.
            return LastKnownBalance >= amount;
        }
    }
}
