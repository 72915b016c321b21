/*
 * Builds and tracks the 3D objects on the Reversi board: discs, legal-move hint markers and one
 * selector. Each logical cell from 0 to 63 is turned into a position local to the holder through
 * BoardLayout. Discs are kept in a cell-keyed dictionary, so placing on an occupied cell reuses
 * that disc instead of making a second one. Every object is instantiated under the holder, has the
 * prefab's own behaviours and animators stripped, and only then gets its view component added.
 * SyncSnapshot rebuilds everything from a server byte array, while SpawnDisc and the per-disc
 * flips drive animated moves.
 */
using System.Collections.Generic;
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Reversi 盤面の View: 石・hint・セレクタを生成し、論理 cell (0..63) から
    /// <see cref="BoardLayout"/> で盤面ローカル座標へ配置する。
    /// 石の存在判定の正本は論理側で、本クラスは論理 cell と実体の対応 (<see cref="discs"/>) だけを保持する。
    /// 生成したオブジェクトは <see cref="StripAssetBehaviours"/> でプレハブ付属の
    /// <c>MonoBehaviour</c> / <c>Animator</c> を除去してからビューを付与する。
    /// </summary>
    public sealed class BoardView : MonoBehaviour
    {
        /// <summary>
        /// Parent of every disc, hint and selector this class instantiates. The positions from
        /// BoardLayout are local to it, and Awake looks it up by path when it is left unassigned.
        /// </summary>
        [Tooltip("石/hint/セレクタの親 (PF_Chessboard/ChessHolder)。未割当なら名前で自動解決。")]
        [SerializeField]
        private Transform chessHolder;

        [Tooltip("石プレハブ (PF_Chess)。")]
        [SerializeField]
        private GameObject discPrefab;

        [Tooltip("hint プレハブ (PF_Hint)。")]
        [SerializeField]
        private GameObject hintPrefab;

        [Tooltip("セレクタプレハブ (PF_Selector)。")]
        [SerializeField]
        private GameObject selectorPrefab;

        /// <summary>論理 cell → 実体。</summary>
        private readonly Dictionary<int, DiscView> discs = new Dictionary<int, DiscView>(BoardIndex.CellCount);

        /// <summary>
        /// Holds only the markers made by ShowHints, and ClearHints destroys and empties it.
        /// </summary>
        private readonly List<HintMarkerView> hints = new List<HintMarkerView>(32);
        /// <summary>
        /// Stays null until the first read of Selector creates it.
        /// </summary>
        private SelectorView selector;

        /// <summary>石/hint/セレクタの親。</summary>
        public Transform ChessHolder
        {
            get { return this.chessHolder; }
        }

        /// <summary>セレクタの実体 (遅延生成)。</summary>
        public SelectorView Selector
        {
            // Every read goes through EnsureSelector, so the first read instantiates the selector.
            get { return this.EnsureSelector(); }
        }

        private void Awake()
        {
            // GameObject.Find only finds active objects. If nothing is found, chessHolder stays
            // null and later Instantiate calls put objects at the scene root.
            if (this.chessHolder == null)
            {
                GameObject found = GameObject.Find("PF_Chessboard/ChessHolder");
                if (found != null)
                {
                    this.chessHolder = found.transform;
                }
            }
        }

        /// <summary>その色の石の現在枚数。</summary>
        public int CountOf(DiscColor color)
        {
            // Scans every tracked disc's Color. PlayFlip switches Color when the flip starts, so a
            // disc that is mid-flip already counts as its new color.
            int count = 0;
            foreach (KeyValuePair<int, DiscView> kv in this.discs)
            {
                if (kv.Value.Color == color)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>この論理 cell の実体を返す (無ければ null)。</summary>
        public DiscView DiscAt(int cell)
        {
            DiscView view;
            // A cell that was never placed, or was emptied by ClearDiscs, gives null.
            return this.discs.TryGetValue(cell, out view) ? view : null;
        }

        /// <summary>
        /// 演出なしで確定配置する (同じ cell に既存実体があれば再初期化し二重生成しない)。
        /// </summary>
        public void SetDiscInstant(int cell, DiscColor color)
        {
            DiscView view;
            // An existing disc is only re-placed and re-colored, so the dictionary never holds two
            // objects for one cell.
            if (this.discs.TryGetValue(cell, out view))
            {
                view.InitInstant(cell, color);
                return;
            }

            // instant: true makes CreateDisc position and rotate the disc before it is stored.
            this.discs[cell] = this.CreateDisc(cell, color, instant: true);
        }

        /// <summary>
        /// 石を空中からスポーン → 下で停止の演出付きで置く。同一 cell に実体があれば
        /// 二重生成せず即時確定してコールバックを呼ぶ。
        /// </summary>
        /// <param name="cell">配置先の論理 cell。</param>
        /// <param name="color">配置する石の色。</param>
        /// <param name="onDone">この演出終了時コールバック (連鎖完了判定用)。null 可。</param>
        public DiscView SpawnDisc(int cell, DiscColor color, System.Action onDone)
        {
            // When the cell is occupied, the disc is snapped rather than animated.
            if (this.discs.TryGetValue(cell, out DiscView existing))
            {
                existing.InitInstant(cell, color);
                // In this branch onDone runs synchronously, before the method returns.
                onDone?.Invoke();
                return existing;
            }

            // With instant false, CreateDisc leaves the placement to PlaySpawn, which sets cell,
            // color and start pose itself.
            DiscView view = this.CreateDisc(cell, color, instant: false);
            this.discs[cell] = view;
            view.PlaySpawn(cell, color, onDone);
            return view;
        }

        /// <summary>配置済みの石をすべて破棄する。</summary>
        public void ClearDiscs()
        {
            foreach (KeyValuePair<int, DiscView> kv in this.discs)
            {
                if (kv.Value != null)
                {
                    // Destroy takes effect at the end of the frame, but the dictionary is cleared
                    // right away, so DiscAt returns null immediately after this call.
                    Destroy(kv.Value.gameObject);
                }
            }

            this.discs.Clear();
        }

        /// <summary>
        /// サーバー状態スナップショットから盤を同期する。hint と石を一掃してから、
        /// 空でない cell に演出なしで石を置き直す。
        /// </summary>
        public void SyncSnapshot(byte[] board)
        {
            // A null or too-short array is ignored completely, and the current hints and discs
            // stay as they are.
            if (board == null || board.Length < BoardIndex.CellCount)
            {
                return;
            }

            // Because every disc is removed first, each SetDiscInstant below creates a fresh disc
            // rather than reusing one.
            this.ClearHints();
            this.ClearDiscs();
            for (int cell = 0; cell < BoardIndex.CellCount; cell++)
            {
                byte color = board[cell];
                // Byte 0 means empty. Any other value is cast straight to DiscColor.
                if (color != 0)
                {
                    this.SetDiscInstant(cell, (DiscColor)color);
                }
            }
        }

        /// <summary>進行中の演出を止め、全石を現在の色の向き・座標に確定する。</summary>
        public void SettleAllDiscs()
        {
            foreach (KeyValuePair<int, DiscView> kv in this.discs)
            {
                if (kv.Value != null)
                {
                    // Settle stops any running spawn or flip, so that disc's onDone callback is
                    // never invoked.
                    kv.Value.Settle();
                }
            }
        }

        /// <summary>
        /// 置ける候補 cell に hint マーカーを出す。既存の hint は先に消す。
        /// </summary>
        public void ShowHints(IReadOnlyList<int> cells, DiscColor color)
        {
            this.ClearHints();
            // A null list clears the markers without adding any, and an empty list does the same.
            if (cells == null)
            {
                return;
            }

            for (int i = 0; i < cells.Count; i++)
            {
                // Each marker is a new prefab instance. Markers are never reused between calls.
                GameObject instance = Instantiate(this.hintPrefab, this.chessHolder);
                StripAssetBehaviours(instance);
                HintMarkerView marker = instance.AddComponent<HintMarkerView>();
                marker.Init(cells[i], color);
                this.hints.Add(marker);
            }
        }

        /// <summary>hint をすべて破棄する。</summary>
        public void ClearHints()
        {
            foreach (HintMarkerView hint in this.hints)
            {
                if (hint != null)
                {
                    Destroy(hint.gameObject);
                }
            }

            this.hints.Clear();
        }

        /// <summary>
        /// Stripping runs before AddComponent, so the view component added here is not itself
        /// removed.
        /// </summary>
        private DiscView CreateDisc(int cell, DiscColor color, bool instant)
        {
            GameObject instance = Instantiate(this.discPrefab, this.chessHolder);
            StripAssetBehaviours(instance);
            DiscView view = instance.AddComponent<DiscView>();
            if (instant)
            {
                view.InitInstant(cell, color);
            }

            return view;
        }

        private SelectorView EnsureSelector()
        {
            if (this.selector != null)
            {
                return this.selector;
            }

            GameObject instance = Instantiate(this.selectorPrefab, this.chessHolder);
            StripAssetBehaviours(instance);
            this.selector = instance.AddComponent<SelectorView>();
            // A new selector sits on cell 0 with no glide and stays hidden until a caller shows
            // it.
            this.selector.SetCell(0, snap: true);
            this.selector.SetVisible(false);
            return this.selector;
        }

        /// <summary>
        /// 生成オブジェクトとその子から、プレハブ付属の <c>MonoBehaviour</c> を無効化して破棄し、
        /// 続いて <c>Animator</c> を無効化して破棄する。Missing (null) の <c>MonoBehaviour</c> 要素は飛ばす。
        /// </summary>
        private static void StripAssetBehaviours(GameObject go)
        {
            // 子も含めて全派生を対象にする。
            foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Missing-script entries come back as null and are skipped.
                if (behaviour == null)
                {
                    continue;
                }

                // Destroy is deferred, so the behaviour is disabled first to stop its Update from
                // running during the rest of this frame.
                behaviour.enabled = false;
                Destroy(behaviour);
            }

            foreach (Animator animator in go.GetComponentsInChildren<Animator>(true))
            {
                // The Animator is disabled in the same way, so it no longer drives the object
                // before it is removed.
                animator.enabled = false;
                Destroy(animator);
            }
        }
    }
}
