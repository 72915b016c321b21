/*
 * Sends match results and point grants to the launcher through the shared client inherited from
 * PointSDKBase. When offline, both methods stop early and report failure to the callback.
 * Otherwise they pass gameIdentifier as the source tag and relay the client's response to
 * onComplete.
 */
using UnityEngine;

namespace PointSDK
{
    /// <summary>
    /// Handles earning (adding) points to the Launcher.
    /// Use this when the player completes a level, achieves something, etc.
    /// </summary>
    public class PointEarner : PointSDKBase
    {
        /// <summary>
        /// Hidden from the Inspector but still serialized, so its value is the tag sent with every
        /// grant and match report from this component.
        /// </summary>
        [HideInInspector]
        [SerializeField] private string gameIdentifier = "InGame";

        /// <summary>
        /// 試合結果を報告する (勝敗 / 連勝 / ランク自動更新)。
        /// 成功時は onComplete に新しい winStreak, rankTier, rankPoints, rankDelta が渡る。
        /// </summary>
        public void ReportMatchResult(bool won, string description = "", System.Action<bool, ReportMatchResultResponse> onComplete = null)
        {
            if (!IsConnected)
            {
                Debug.LogWarning("[PointEarner] Not connected. Match result not reported.");
                // No response exists here, so callers must handle a null second argument on
                // failure.
                onComplete?.Invoke(false, null);
                return;
            }

            client.ReportMatchResult(won, gameIdentifier, description, (response) =>
            {
                if (response.success)
                {
                    // The delta format prints signed values: 12 becomes +12, -5 stays -5, and 0
                    // prints as 0.
                    Debug.Log($"[PointEarner] Match result reported: won={won}, " +
                              $"streak={response.winStreak}, rank={response.rankTier}({response.rankPoints}rp, " +
                              $"delta={response.rankDelta:+#;-#;0})");
                }
                else
                {
                    Debug.LogWarning($"[PointEarner] Failed to report match result: {response.error}");
                }

                // The full response is passed even when success is false, so callers can read its
                // error.
                onComplete?.Invoke(response.success, response);
            });
        }

        /// <summary>
        /// Adds points to the user's balance.
        /// Result is returned via callback.
        /// </summary>
        public void EarnPoints(long amount, string description, System.Action<bool> onComplete = null)
        {
            // Checked before the connection, so a zero or negative amount is rejected even while
            // offline.
            if (amount <= 0)
            {
                Debug.LogWarning("[PointEarner] Amount must be positive.");
                onComplete?.Invoke(false);
                return;
            }

            if (!IsConnected)
            {
                Debug.LogWarning("[PointEarner] Not connected to launcher. Points not earned.");
                onComplete?.Invoke(false);
                return;
            }

            client.AddPoints(amount, gameIdentifier, description, (response) =>
            {
                if (response.success)
                {
                    // Only a successful add updates the cached balance and raises OnBalanceChanged
                    // on this component; a failure leaves both untouched.
                    LastKnownBalance = response.newBalance;
                    RaiseBalanceChanged(response.newBalance);
                    Debug.Log($"[PointEarner] Earned {amount} points. New balance: {response.newBalance}");
                }
                else
                {
                    Debug.LogWarning($"[PointEarner] Failed to earn points: {response.error}");
                }

                onComplete?.Invoke(response.success);
            });
        }
    }
}
