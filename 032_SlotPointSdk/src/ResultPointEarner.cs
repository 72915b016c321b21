/*
 * Settles a finished slot session against the Launcher balance in one of two ways. Each way runs
 * as a coroutine, started only after a PointEarner is found in the scene. Both routines poll for a
 * connection for up to ten seconds, then stop with a warning. The escrow path records the result
 * and pays back the final coin count. The net path first fetches the prior balance for a callback,
 * then records the result and adds only a positive net.
 */
using System;
using PointSDK;
using UnityEngine;

namespace Slot.PointSdk
{
    /// <summary>
    /// Slot 結果画面で生成され、セッション結果を Launcher のポイントに反映する。
    ///
    /// ミラー計上方式: ゲーム開始時に掛け金を引き出し済みなので、
    ///   SettleEscrow(finalCoins, net) … ReportMatchResult(net>0) + EarnPoints(finalCoins)。
    /// 差分方式:
    ///   SettleNet(net) … 残高取得 → ReportMatchResult(net>0) → net>0 なら EarnPoints(net)。
    ///
    /// 接続が確立していなければ最大 10 秒待ち、それでも未接続ならログだけ出して終了。
    /// </summary>
    public sealed class ResultPointEarner : MonoBehaviour
    {
        /// <summary>net>0 は加算＋勝ち記録、net<0 は負け記録のみ（減算なし）、0 は何もしない。</summary>
        public void SettleNet(int net, Action<long> onBalanceBefore = null)
        {
            // Without a PointEarner nothing is settled and onBalanceBefore is never called.
            var earner = FindFirstObjectByType<PointEarner>();
            if (earner == null)
            {
                Debug.LogWarning("[Slot.PointSdk] PointEarner がシーンに見つかりません (Boot の PointSDKPersistent を確認)。");
                return;
            }
            StartCoroutine(SettleRoutine(earner, net, onBalanceBefore));
        }

        /// <summary>
        /// Passes the gain straight through, so a negative gain only reaches the error log.
        /// </summary>
        public void EarnGain(int gain, Action<long> onBalanceBefore = null) => SettleNet(gain, onBalanceBefore);

        /// <summary>ミラー計上方式: 終了時の払い戻し（最終コインの加算 + 勝敗記録）。</summary>
        public void SettleEscrow(long finalCoins, int net)
        {
            var earner = FindFirstObjectByType<PointEarner>();
            if (earner == null)
            {
                Debug.LogWarning("[Slot.PointSdk] PointEarner がシーンに見つかりません (Boot の PointSDKPersistent を確認)。");
                return;
            }
            StartCoroutine(SettleEscrowRoutine(earner, finalCoins, net));
        }

        private System.Collections.IEnumerator SettleEscrowRoutine(PointEarner earner, long finalCoins, int net)
        {
            // Unscaled delta time keeps this wait counting down even when Time.timeScale is zero.
            float remaining = 10f;
            while (remaining > 0f && earner != null && !earner.IsConnected)
            {
                remaining -= Time.unscaledDeltaTime;
                yield return null;
            }

            // Unity's null check also ends the routine quietly if the earner was destroyed during
            // the wait.
            if (earner == null)
                yield break;

            if (!earner.IsConnected)
            {
                Debug.LogWarning($"[Slot.PointSdk] Launcher 未接続のためエスクロー払い戻し {finalCoins}pt を送信できません " +
                                 "(掛け金は引き出し済み。Launcher の取引履歴 'Slot stake escrow' から復旧可)。");
                yield break;
            }

            // A net of zero reports neither a win nor a loss, yet net 0 with finalCoins 100 still
            // pays out 100.
            if (net != 0)
                earner.ReportMatchResult(net > 0, "Slot session");

            // The payout is the whole final count because the stake left at the start: stake 100
            // ending at 130 pays 130, so the Launcher gains 30 overall.
            if (finalCoins > 0)
            {
                earner.EarnPoints(finalCoins, "Slot escrow payout", success =>
                {
                    if (success)
                        Debug.Log($"[Slot.PointSdk] エスクロー払い戻し +{finalCoins}pt 成功 (net {net:+#;-#;0})。");
                    else
                        Debug.LogWarning($"[Slot.PointSdk] エスクロー払い戻し +{finalCoins}pt 失敗。Launcher の取引履歴から復旧可。");
                });
            }
        }

        private System.Collections.IEnumerator SettleRoutine(PointEarner earner, int net, Action<long> onBalanceBefore)
        {
            float remaining = 10f;
            while (remaining > 0f && earner != null && !earner.IsConnected)
            {
                remaining -= Time.unscaledDeltaTime;
                yield return null;
            }

            if (earner == null)
                yield break;

            if (!earner.IsConnected)
            {
                Debug.LogWarning($"[Slot.PointSdk] Launcher 未接続のため net {net:+#;-#;0}pt 精算スキップ。");
                yield break;
            }

            // The callback writes these locals and the loop below polls them; the flag tells a
            // real answer apart from the -1 default.
            bool gotBalance = false;
            long balanceBefore = -1;
            earner.RefreshBalance(b =>
            {
                balanceBefore = b;
                gotBalance = true;
            });
            // After five seconds without an answer, settlement still goes ahead, only without
            // calling onBalanceBefore.
            float fetchTimeout = 5f;
            while (!gotBalance && fetchTimeout > 0f && earner != null)
            {
                fetchTimeout -= Time.unscaledDeltaTime;
                yield return null;
            }
            // Negative balances are not forwarded, so the callback only sees zero or above.
            if (gotBalance && balanceBefore >= 0)
                onBalanceBefore?.Invoke(balanceBefore);

            // The result is reported before any points are added, even when the balance fetch
            // timed out.
            if (net != 0)
                earner.ReportMatchResult(net > 0, "Slot session");

            if (net > 0)
            {
                earner.EarnPoints(net, "Slot net profit", success =>
                {
                    if (success)
                        Debug.Log($"[Slot.PointSdk] +{net}pt 加算成功。");
                    else
                        Debug.LogWarning($"[Slot.PointSdk] +{net}pt 加算失敗。");
                });
            }
            else if (net < 0)
            {
                // 負値はミラー計上方式の SettleEscrow が扱うため、ここでは減算せずエラーログのみ。
                Debug.LogError($"[Slot.PointSdk] SettleNet に負値 {net} が渡されました (ミラー方式は SettleEscrow を使う)。減算は行いません。");
            }
        }
    }
}
