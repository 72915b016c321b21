using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// hint マーカー 1 個 (置ける候補マス) の View: 論理 cell へ配置し、手番側色
    /// (黒手番=黒 / 白手番=白) を適用する。合法手判定自体は持たず、渡された cell に従うのみ。
    /// </summary>
    public sealed class HintMarkerView : MonoBehaviour
    {
        private Material instancedMaterial;

        /// <summary>論理 cell へ配置し、色を適用する。</summary>
        public void Init(int cell, DiscColor color)
        {
            this.transform.localPosition = BoardLayout.LocalPosOf(cell);
            // MeshRenderer is not a MonoBehaviour, so it survives StripAssetBehaviours.
            MeshRenderer mesh = this.GetComponent<MeshRenderer>();
            if (mesh != null)
            {
                // 色差し替えは複製されたマテリアル instance に対して行う。
                this.instancedMaterial = mesh.material;
                this.instancedMaterial.color = color == DiscColor.Black ? Color.black : Color.white;
            }
        }

        /// <summary>Init で複製したマテリアル instance を破棄する。</summary>
        private void OnDestroy()
        {
            if (this.instancedMaterial != null)
            {
                Destroy(this.instancedMaterial);
            }
        }
    }
}
