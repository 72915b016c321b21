using Baccarat.Logic;
using UnityEngine;

namespace Baccarat.Views
{
    /// <summary>
    /// カードのテクスチャを Suit × Rank で引く規約表。
    ///
    ///   textures[(int)Suit * 13 + (int)Rank - 1] = Get(suit, rank)
    ///
    /// 利用側は Get(..) で返る Texture2D を読み、FrontUv / BackUv を uvRect に設定して表示する。
    /// </summary>
    public sealed class CardTextureLibrary : MonoBehaviour
    {
        /// <summary>
        /// Example: suit 2, rank 1 gives index 2*13 + 0 = 26; rank starts at 1, hence the -1.
        /// </summary>
        [Tooltip("52 枚。index = (int)suit*13 + ((int)rank-1)。エディタ拡張で自動割当。")]
        [SerializeField] private Texture2D[] textures = new Texture2D[52];

        [Tooltip("カード表面の uvRect (アトラス左側、px x[33..360] y[10..512] 由来)。")]
        [SerializeField] private Rect frontUv = new Rect(0.0322f, 0.5f, 0.3193f, 0.4902f);

        [Tooltip("カード裏面の uvRect (アトラス右側)。face-down 演出用に保持。")]
        [SerializeField] private Rect backUv = new Rect(0.3613f, 0.5f, 0.3164f, 0.4902f);

        public Rect FrontUv => frontUv;
        public Rect BackUv  => backUv;
        /// <summary>表面 uvRect の幅/高さ比。height が 0 以下なら 0.65。</summary>
        public float CardAspect => frontUv.height > 0f ? frontUv.width / frontUv.height : 0.65f;

        public Texture2D Get(Suit suit, Rank rank)
        {
            int idx = (int)suit * 13 + ((int)rank - 1);
            // Out-of-range suit or rank values give null, not an exception.
            if (textures == null || idx < 0 || idx >= textures.Length) return null;
            return textures[idx];
        }
    }
}
