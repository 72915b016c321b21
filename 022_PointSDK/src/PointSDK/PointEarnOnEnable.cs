/*
 * Grants points each time its GameObject becomes active, or only the first time when
 * fireOnlyOncePerLifetime is set. Every enable checks the amount, looks up a PointEarner in the
 * scene and checks its connection, then hands the grant to EarnPoints and logs the callback
 * result.
 */
using UnityEngine;

namespace PointSDK
{
    /// <summary>
    /// GameObject の OnEnable で PointEarner 経由のポイント加算を行う汎用ブリッジ
    /// ガチャスロットの当たり演出や、任意の「報酬演出」などに付けて使う
    /// 既存の <see cref="PointEarner.EarnPoints"/> を呼ぶだけの薄い中間層
    /// </summary>
    public class PointEarnOnEnable : MonoBehaviour
    {
        [Tooltip("加算するポイント数 (1 以上)。PointSDK 側で 0 以下は弾かれる")]
        [SerializeField] private long amount = 1;

        [Tooltip("ランチャー側の付与履歴に残す説明文 (例: \"Gacha SR\")")]
        [SerializeField] private string description = "OnEnable reward";

        [Tooltip("ON: コンポーネント生存中 1 回だけ発火 / OFF: OnEnable のたびに発火")]
        [SerializeField] private bool fireOnlyOncePerLifetime = false;

        [Tooltip("加算結果を Console にログ出力する")]
        [SerializeField] private bool logOnFire = true;

        /// <summary>
        /// Set before the request is sent, so with the once-only option a grant whose EarnPoints
        /// call later fails still counts as fired. Skipped enables (bad amount, no earner, offline)
        /// leave it false, so a later enable retries.
        /// </summary>
        private bool hasFired;

        private void OnEnable()
        {
            if (fireOnlyOncePerLifetime && hasFired) return;

            if (amount <= 0)
            {
                Debug.LogWarning($"[PointEarnOnEnable] '{name}': amount は 1 以上である必要があります (現在: {amount})");
                return;
            }

            // Looked up on every enable rather than cached, so an earner added or replaced after
            // this object was created is still found.
            PointEarner earner = FindFirstObjectByType<PointEarner>();
            if (earner == null)
            {
                Debug.LogWarning($"[PointEarnOnEnable] '{name}': シーン内に PointEarner が見つかりません。スキップします。");
                return;
            }

            if (!earner.IsConnected)
            {
                Debug.LogWarning($"[PointEarnOnEnable] '{name}': ランチャー未接続のためスキップします (Availability={earner.LauncherAvailability})");
                return;
            }

            hasFired = true;

            // コールバック時点の値が変わらないよう、ここで値を捕捉して渡す
            long capturedAmount = amount;
            string capturedName = name;
            bool capturedLog = logOnFire;

            earner.EarnPoints(capturedAmount, description, (success) =>
            {
                if (!capturedLog) return;
                if (success)
                {
                    Debug.Log($"[PointEarnOnEnable] {capturedName}: +{capturedAmount} pt 加算成功");
                }
                else
                {
                    Debug.LogWarning($"[PointEarnOnEnable] {capturedName}: +{capturedAmount} pt 加算失敗");
                }
            });
        }
    }
}
