/*
 * Returns any tracked ball that leaves a fixed world-space box to its recorded start position,
 * shifted along X if another ball already sits there. Start waits one frame and records the
 * positions of the balls in GameControl.m_Current.m_Balls plus the cue ball. It then polls every
 * checkInterval seconds for as long as the coroutine runs, skipping kinematic, inactive or
 * destroyed balls. ResetBall measures the ball's radius and gets a spot from FindFreeSpot, which
 * tests each candidate with Occupied. It then clears the velocity and moves the transform.
 */
using System.Collections;
using UnityEngine;

namespace ArcadePool3D
{
    /// <summary>
    /// 球が台の境界から落ちて消えないように守る安全網。
    /// 指定 Bounds の外に出た玉だけを初期位置 (塞がっていれば横へずらした位置) へ戻す。
    ///
    /// 責務の切り分け:
    ///   - 通常プレイ中の安全網のみ。勝敗判定はしない。
    ///   - 停止中（kinematic）の玉は触らない。
    ///   - Cue (MainBall) / 各 Ball を [SerializeField] で抱えず、GameControl の登録から取得する。
    /// </summary>
    public sealed class BallOutOfBoundsResetter : MonoBehaviour
    {
        [Tooltip("プレイ空間 (ワールド座標)。この Bounds の外に出た玉を初期位置へ復帰させる。\n台 + レール + 空中ジャンプ分を余裕をもって覆うこと (狭すぎると正常なジャンプ球まで戻る)。")]
        [SerializeField] private Vector3 boundsCenter = new(0f, 2f, 0f);
        [SerializeField] private Vector3 boundsSize = new(16f, 12f, 26f);

        [Tooltip("判定間隔 (秒)。毎フレーム判定は不要。")]
        [SerializeField] private float checkInterval = 0.25f;

        [Tooltip("初期位置が他球で塞がっているときに横へずらす間隔 (m)。")]
        [SerializeField] private float nudgeStep = 0.35f;

        // 玉 -> 初期位置。
        private readonly System.Collections.Generic.Dictionary<Transform, Vector3> homes = new();

        private IEnumerator Start()
        {
            // 1 フレーム待ってから登録済みの玉の初期位置を採る。
            yield return null;

            var gc = GameControl.m_Current;
            if (gc != null)
            {
                for (int i = 0; i < gc.m_Balls.Count; i++)
                {
                    var ball = gc.m_Balls[i];
                    // Assigning by index instead of calling Add means a ball that is both in
                    // m_Balls and the current MainBall is tracked only once.
                    if (ball != null) homes[ball.transform] = ball.transform.position;
                }
            }
            if (MainBall.m_Current != null)
            {
                homes[MainBall.m_Current.transform] = MainBall.m_Current.transform.position;
            }
            Debug.Log($"[BallOutOfBoundsResetter] tracking {homes.Count} ball(s).");

            // The wait and the box are built once, so later edits to checkInterval, boundsCenter
            // or boundsSize are not picked up; with the defaults the box spans x −8..8, y −4..8, z
            // −13..13.
            var wait = new WaitForSeconds(checkInterval);
            var bounds = new Bounds(boundsCenter, boundsSize);

            while (true)
            {
                yield return wait;

                foreach (var kv in homes)
                {
                    var t = kv.Key;
                    // Balls that Hole deactivates on pocketing are skipped here, so they are not
                    // pulled back onto the table.
                    if (t == null || !t.gameObject.activeInHierarchy) continue;

                    var rb = t.GetComponent<Rigidbody>();
                    if (rb != null && rb.isKinematic) continue;   // 待機中は触らない

                    if (bounds.Contains(t.position)) continue;

                    ResetBall(t, kv.Value);
                }
            }
        }

        private void ResetBall(Transform t, Vector3 home)
        {
            var rb = t.GetComponent<Rigidbody>();

            // 球半径で玉同士の重なりを判定する。
            float radius = 0.3f;
            var col = t.GetComponent<SphereCollider>();
            if (col != null)
            {
                // For example, a collider radius of 0.5 on an object scaled 0.6 gives 0.3; without
                // a SphereCollider the 0.3 default stays.
                radius = col.radius * Mathf.Max(t.lossyScale.x, t.lossyScale.z);
            }

            Vector3 spot = FindFreeSpot(home, radius, t);

            if (rb != null && !rb.isKinematic)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            t.position = spot;

            Debug.Log($"[BallOutOfBoundsResetter] '{t.name}' が台外に出たため初期位置へ復帰 → {spot}");
        }

        // home を中心に X 方向へ少しずつずらして、他の玉と重ならない位置を探す。
        // home + nudgeStep*n を順に試す (home, -h, +h, -2h, +2h, ...)。見つからなければ home のまま。
        private Vector3 FindFreeSpot(Vector3 home, float radius, Transform self)
        {
            const int maxSteps = 16;
            for (int i = 0; i < maxSteps; i++)
            {
                // Offsets run 0, −1, +1, −2, +2 … +7, −8; with nudgeStep 0.35 the fourth try (i =
                // 3) is home − 0.70 on X.
                int offset = (i + 1) / 2 * (i % 2 == 0 ? 1 : -1);
                var candidate = home + new Vector3(offset * nudgeStep, 0f, 0f);
                if (!Occupied(candidate, radius, self)) return candidate;
            }
            return home;
        }

        private static bool Occupied(Vector3 pos, float radius, Transform self)
        {
            // The 5% margin makes a touching ball count as blocking; hits without a Ball component
            // are ignored.
            var hits = Physics.OverlapSphere(pos, radius * 1.05f);
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].transform == self) continue;
                if (hits[i].GetComponent<Ball>() != null) return true;
            }
            return false;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0f, 1f, 0.5f, 0.6f);
            Gizmos.DrawWireCube(boundsCenter, boundsSize);
        }
    }
}
