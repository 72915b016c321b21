using System.Collections;
using UnityEngine;

namespace PointSDK
{
    /// <summary>
    /// <see cref="PointEarner"/> 経由で試合結果やポイント加算を送る共通コルーチンヘルパー。
    ///
    /// 実運用で必須の処理を集中させる:
    /// - Launcher 接続完了を待つ（タイムアウトあり）
    /// - 加算前の残高 (-1 のときはフェッチも行う) を読む
    /// - 勝敗を Launcher に報告し、加算する
    ///
    /// 呼び出し側の MonoBehaviour は <see cref="StartCoroutine"/> に投げるだけで使える。
    /// <code>
    /// StartCoroutine(ResultPointEarn.EarnWhenConnected(earner, 30, "Victory",
    ///     onBalanceBefore: prev => previousBalance = prev,
    ///     matchWon: true));
    /// </code>
    /// </summary>
    public static class ResultPointEarn
    {
        /// <summary>Maximum wait time for the PointEarner connection to be ready.</summary>
        public const float ConnectTimeoutSeconds = 10f;

        /// <summary>Maximum wait time for RefreshBalance callback when the cached balance is unknown.</summary>
        public const float FetchTimeoutSeconds = 5f;

        /// <summary>
        /// Launcher 接続完了を待ってから、残高取得・勝敗報告・ポイント加算の流れを実行する。
        /// </summary>
        /// <param name="earner">シーン内に置いた PointEarner。null なら何もしない。</param>
        /// <param name="gain">加算ポイント。0 の場合は加算スキップ（試合報告のみ）。</param>
        /// <param name="description">Launcher 側の付与履歴に残る説明文。</param>
        /// <param name="onBalanceBefore">加算前の残高。フェッチ失敗時は呼ばれない（呼び出し側で -1 を表示）。</param>
        /// <param name="matchWon">null 以外なら <see cref="PointEarner.ReportMatchResult"/> を呼ぶ。</param>
        public static IEnumerator EarnWhenConnected(
            PointEarner earner,
            int gain,
            string description,
            System.Action<long> onBalanceBefore = null,
            bool? matchWon = null)
        {
            // The null checks inside the loops let the coroutine stop if the earner is destroyed
            // while it waits.
            if (earner == null) yield break;

            // 接続完了待ち (タイムアウトで諦め)
            float remaining = ConnectTimeoutSeconds;
            while (remaining > 0f && earner != null && !earner.IsConnected)
            {
                // Unscaled time, so the 10 second wait still counts down while timeScale is 0.
                remaining -= Time.unscaledDeltaTime;
                yield return null;
            }

            // yield 中に Destroy されている可能性を捨てない
            if (earner == null) yield break;

            if (!earner.IsConnected)
            {
                Debug.LogWarning($"[ResultPointEarn] Launcher 未接続のため +{gain}pt 送信スキップ。");
                yield break;
            }

            // 加算前の残高をここで取得しておく。
            bool gotBalance = false;
            long balanceBefore = -1;
            earner.RefreshBalance((b) =>
            {
                balanceBefore = b;
                gotBalance = true;
            });
            float fetchTimeout = FetchTimeoutSeconds;
            while (!gotBalance && fetchTimeout > 0f && earner != null)
            {
                fetchTimeout -= Time.unscaledDeltaTime;
                yield return null;
            }

            // A timed-out or -1 fetch skips the callback, but the match report and earn still go
            // ahead.
            if (gotBalance && balanceBefore >= 0)
            {
                onBalanceBefore?.Invoke(balanceBefore);
            }

            // 勝敗報告はポイント加算と独立して先に送る
            if (matchWon.HasValue)
            {
                // Sent without waiting for a reply, so the report and the earn may finish in
                // either order.
                earner.ReportMatchResult(matchWon.Value, description);
            }

            // 加算
            if (gain > 0)
            {
                earner.EarnPoints(gain, description, (success) =>
                {
                    if (success)
                        Debug.Log($"[ResultPointEarn] +{gain}pt 加算成功 ({description})。");
                    else
                        Debug.LogWarning($"[ResultPointEarn] +{gain}pt 加算失敗 ({description})。");
                });
            }
        }
    }
}
