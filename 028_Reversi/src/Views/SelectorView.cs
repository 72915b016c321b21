/*
 * Moves the selector toward a logical cell each frame with SmoothDamp, or jumps there when snap is
 * requested. It tints its own copy of the material by turn color and shows or hides itself by
 * toggling its MeshRenderer. The position keeps updating even while hidden.
 */
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// セレクタの View: 渡された論理 cell を座標へ写像し、SmoothDamp でなめらかに追従させる。
    /// 手番側の色の適用と表示 ON/OFF も行う。
    /// </summary>
    public sealed class SelectorView : MonoBehaviour
    {
        [Tooltip("追従のスムーズ時間 (秒)。")]
        [SerializeField]
        private float smoothTime = 0.1f;

        /// <summary>
        /// Black's turn uses this red, and white's turn uses the light blue below.
        /// </summary>
        private static readonly Color BlackTint = new Color(1f, 0f, 0f); // 赤
        private static readonly Color WhiteTint = new Color(0.4f, 0.8f, 1f); // 青

        private int cell;
        private Vector3 velocity;
        private MeshRenderer meshRenderer;
        private Material instancedMaterial;

        private void Awake()
        {
            this.meshRenderer = this.GetComponent<MeshRenderer>();
            if (this.meshRenderer != null)
            {
                // sharedMaterial を変更しないよう複製した instance を使い、OnDestroy で破棄する。
                this.instancedMaterial = this.meshRenderer.material;
            }
        }

        /// <summary>複製したマテリアル instance を破棄する。</summary>
        private void OnDestroy()
        {
            if (this.instancedMaterial != null)
            {
                Destroy(this.instancedMaterial);
            }
        }

        /// <summary>現在の論理 cell へスムーズ追従する。</summary>
        private void Update()
        {
            Vector3 target = BoardLayout.LocalPosOf(this.cell);
            // velocity is carried between frames in the field, so a change of target cell curves
            // smoothly instead of restarting from rest.
            this.transform.localPosition = Vector3.SmoothDamp(this.transform.localPosition, target, ref this.velocity, this.smoothTime);
        }

        /// <summary>追従目標の論理 cell を更新する (snap=true は瞬時に移動)。</summary>
        public void SetCell(int newCell, bool snap = false)
        {
            this.cell = newCell;
            if (snap)
            {
                // A snap moves the selector straight to the cell. Update then has no distance left
                // to cover.
                this.transform.localPosition = BoardLayout.LocalPosOf(this.cell);
            }
        }

        /// <summary>手番側の色を適用する (赤=黒 / 青=白)。</summary>
        public void SetColor(DiscColor color)
        {
            if (this.instancedMaterial != null)
            {
                this.instancedMaterial.color = color == DiscColor.Black ? BlackTint : WhiteTint;
            }
        }

        /// <summary>MeshRenderer の有効/無効で表示を切り替える。</summary>
        public void SetVisible(bool visible)
        {
            if (this.meshRenderer != null)
            {
                // Only the renderer is toggled, so Update keeps moving the selector toward its
                // cell while it is hidden.
                this.meshRenderer.enabled = visible;
            }
        }
    }
}
