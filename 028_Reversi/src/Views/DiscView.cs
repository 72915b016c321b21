/*
 * Animates a single disc: it drops in from above when placed and lifts while rotating when
 * flipped. Its colour is shown by rotation, with black at 180° around X and white at 0°. Only one
 * coroutine runs at a time: each new animation stops the previous one, and Settle stops the
 * current one and snaps the disc to the pose matching its current Color. Each animation calls its
 * onDone when it finishes normally. A routine that is stopped never calls it.
 */
using System.Collections;
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// 石 1 枚の View 演出: 空中からの減速着地 (<see cref="PlaySpawn"/>) と
    /// 表裏反転 (<see cref="PlayFlip"/>)。View は表示状態の保持のみを行う。
    ///
    /// 表裏の向き: 黒=X 軸 180° / 白=0°。
    /// </summary>
    public sealed class DiscView : MonoBehaviour
    {
        /// <summary>着地 (落下) 演出の所要秒数。</summary>
        public const float SpawnDuration = 0.3f;

        /// <summary>表裏反転演出の所要秒数。</summary>
        public const float FlipDuration = 0.38f;

        /// <summary>進行中の演出コルーチン (skip 経路で確定するとき停止する)。未演出なら null。</summary>
        private Coroutine routine;

        /// <summary>この石の論理 cell (未初期化なら -1)。</summary>
        public int Cell
        {
            get;
            private set;
        } = -1;

        /// <summary>表示中の向きに対応する石色。</summary>
        public DiscColor Color
        {
            get;
            private set;
        }

        /// <summary>演出なしで確定配置する (初期化・skip 時の正値適用)。</summary>
        public void InitInstant(int cell, DiscColor color)
        {
            this.Cell = cell;
            this.Color = color;
            this.transform.localPosition = BoardLayout.LocalPosOf(cell);
            this.transform.localRotation = RotationOf(color);
        }

        /// <summary>
        /// 石を空中からスポーンし、減速イージングで落下させて下で停止させる。
        /// </summary>
        public void PlaySpawn(int cell, DiscColor color, System.Action onDone)
        {
            this.InitInstant(cell, color);
            // InitInstant sets the final pose first, and SpawnRoutine then adds the vertical drop
            // offset on top of it.
            this.StartRoutine(this.SpawnRoutine(onDone));
        }

        /// <summary>
        /// 石色を反対色に切り替え、その向きへ持ち上げながら回転させる。終了時コールバック (連鎖完了判定用) を呼ぶ。
        /// </summary>
        public void PlayFlip(System.Action onDone)
        {
            // Color switches before the animation starts, so CountOf and Settle already see the
            // new color while the disc is rotating.
            this.Color = this.Color == DiscColor.Black ? DiscColor.White : DiscColor.Black;
            this.StartRoutine(this.FlipRoutine(RotationOf(this.Color), onDone));
        }

        /// <summary>進行中の演出を止め、現在の Color で正しい向き・座標に確定する (強制完了・skip 用)。</summary>
        public void Settle()
        {
            if (this.routine != null)
            {
                // A routine stopped here never reaches its onDone call.
                this.StopCoroutine(this.routine);
                this.routine = null;
            }

            this.transform.localPosition = BoardLayout.LocalPosOf(this.Cell);
            this.transform.localRotation = RotationOf(this.Color);
        }

        private static Quaternion RotationOf(DiscColor color)
        {
            // 黒側=X 軸 180° / 白側=0°。
            return color == DiscColor.Black ? Quaternion.Euler(180f, 0f, 0f) : Quaternion.identity;
        }

        private void StartRoutine(IEnumerator routine)
        {
            // The replaced routine is stopped, and its onDone is dropped.
            if (this.routine != null)
            {
                this.StopCoroutine(this.routine);
            }

            this.routine = this.StartCoroutine(routine);
        }

        private IEnumerator SpawnRoutine(System.Action onDone)
        {
            // The disc starts 0.12 above its cell position and comes down to it.
            const float height = 0.12f;
            Vector3 basePos = BoardLayout.LocalPosOf(this.Cell);
            float t = 0f;
            while (t < SpawnDuration)
            {
                t += Time.deltaTime;
                float u = Mathf.Clamp01(t / SpawnDuration);
                // For example, u = 0.5 gives eased = 0.75, so the disc is 0.12 × 0.25 = 0.03 above
                // its base.
                float eased = 1f - ((1f - u) * (1f - u)); // ease-out (減速停止)。
                this.transform.localPosition = basePos + (Vector3.up * (height * (1f - eased)));
                yield return null;
            }

            this.transform.localPosition = basePos;
            // routine is cleared before onDone runs. If onDone starts a new animation, its
            // reference is not overwritten by this null.
            this.routine = null;
            onDone?.Invoke();
        }

        private IEnumerator FlipRoutine(Quaternion targetRot, System.Action onDone)
        {
            const float liftHeight = 0.06f;
            Vector3 basePos = BoardLayout.LocalPosOf(this.Cell);
            // The flip starts from the current rotation, so a flip that interrupts another one
            // continues from the mid-angle.
            Quaternion fromRot = this.transform.localRotation;
            float t = 0f;
            while (t < FlipDuration)
            {
                t += Time.deltaTime;
                float u = Mathf.Clamp01(t / FlipDuration);
                // Smoothstep gives 0.5 at u = 0.5. The lift below follows sin(πu), so it is 0 at
                // both ends and peaks at 0.06 halfway through.
                float eased = u * u * (3f - (2f * u)); // S 字 (smoothstep)。
                this.transform.localRotation = Quaternion.Slerp(fromRot, targetRot, eased);
                this.transform.localPosition = basePos + (Vector3.up * (liftHeight * Mathf.Sin(u * Mathf.PI)));
                yield return null;
            }

            this.transform.localPosition = basePos;
            this.transform.localRotation = targetRot;
            // routine is cleared before the callback, for the same reason as in SpawnRoutine.
            this.routine = null;
            onDone?.Invoke();
        }
    }
}
