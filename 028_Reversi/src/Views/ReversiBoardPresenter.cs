/*
 * Gives the game-side code a single entry point for the board: moves, passes, input arming,
 * snapshot sync and the opponent-swap display. BindAll must run first. It fills any view
 * references left unassigned from the same GameObject, caches the flow components, and hands the
 * bus and session to every StateComponentBase there. Each public call after that simply forwards
 * to one of those cached components, or to the board and input views. Event handling itself lives
 * in the StateComponents, which reach the views through this presenter's properties.
 */
using System.Collections.Generic;
using Reversi.Adapters;
using Reversi.Adapters.Fsm;
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Reversi 盤面演出の Presenter。フロー・演出操作の公開 API だけを持ち、演出の実体は
    /// <see cref="StateComponentBase"/> 派生の各 StateComponent が実行する。
    /// 各イベントの subscribe は StateComponent 側で行う。
    /// </summary>
    public sealed class ReversiBoardPresenter : MonoBehaviour, IServerBoardPresenter
    {
        /// <summary>
        /// Each of these serialized views, when unassigned, is filled by BindAll from the same
        /// GameObject.
        /// </summary>
        [SerializeField]
        private BoardView board;

        [SerializeField]
        private BoardInputView input;

        [SerializeField]
        private CenterBadgeView badge;

        [SerializeField]
        private DiscCountsView counts;

        [SerializeField]
        private BadgePopView popBadges;

        /// <summary>盤面 View。</summary>
        public BoardView Board
        {
            get { return this.board; }
        }

        /// <summary>入力 View。</summary>
        public BoardInputView Input
        {
            get { return this.input; }
        }

        /// <summary>中央バッジ View。</summary>
        public CenterBadgeView Badge
        {
            get { return this.badge; }
        }

        /// <summary>ポップバッジ View。</summary>
        public BadgePopView PopBadges
        {
            get { return this.popBadges; }
        }

        /// <summary>
        /// These four are null until BindAll runs, so the public flow methods need BindAll to have
        /// run first.
        /// </summary>
        private PlayingPlaceFlowStateComponent placeFlow;
        private PlayingPassFlowStateComponent passFlow;
        private PlayingTurnFlowStateComponent turnFlow;
        private IntermissionOpponentSwapStateComponent swapDisplay;

        /// <summary>
        /// 未割当の View 部品と StateComponent を取得し、各 StateComponent へバス参照とセッション参照を渡す。
        /// </summary>
        public void BindAll(ReversiEventBus bus, IGameSessionView session)
        {
            if (this.board == null)
            {
                this.board = this.GetComponent<BoardView>();
            }

            if (this.input == null)
            {
                this.input = this.GetComponent<BoardInputView>();
            }

            if (this.badge == null)
            {
                this.badge = this.GetComponent<CenterBadgeView>();
            }

            if (this.counts == null)
            {
                this.counts = this.GetComponent<DiscCountsView>();
            }

            if (this.popBadges == null)
            {
                this.popBadges = this.GetComponent<BadgePopView>();
            }

            this.placeFlow = this.GetComponent<PlayingPlaceFlowStateComponent>();
            this.passFlow = this.GetComponent<PlayingPassFlowStateComponent>();
            this.turnFlow = this.GetComponent<PlayingTurnFlowStateComponent>();
            this.swapDisplay = this.GetComponent<IntermissionOpponentSwapStateComponent>();

            // counts must resolve to a component, and board is already resolved at this point.
            this.counts.Bind(this.board);
            // Every StateComponentBase on this GameObject is bound with this presenter and the
            // same bus and session. Views are resolved before this, so the components can use them
            // straight away.
            foreach (StateComponentBase sc in this.GetComponents<StateComponentBase>())
            {
                sc.Bind(this, bus, session);
            }
        }

        /// <summary>入力 View へ着手の送出先を渡して bind する。</summary>
        public void BindPlaceSender(System.Action<int> placeSender)
        {
            // Uses input and board, so when they are not serialized, this must run after BindAll.
            this.input.Bind(this.board, placeSender);
        }

        /// <summary>
        /// サーバー確定の着手 1 件を演出する (石の配置 → 反転チェーン)。受け付けなかった場合は false。
        /// </summary>
        public bool ApplyServerMove(int cell, int color, IReadOnlyList<int> flips)
        {
            // Returns false when a chain is already running, when the target cell is occupied, or
            // when a captured cell has no disc.
            return this.placeFlow.Run(cell, color, flips);
        }

        /// <summary>パスを演出する。</summary>
        public void PlayServerPass(int color, bool isOpponent)
        {
            this.passFlow.Run(color, isOpponent);
        }

        /// <summary>手番の入力受付を開始する。</summary>
        public void ArmInput(int color, IReadOnlyList<int> legalCells)
        {
            this.turnFlow.Arm(color, legalCells);
        }

        /// <summary>入力受付を解除し、サーバー状態スナップショットから盤を同期する。</summary>
        public void SyncBoardSnapshot(byte[] boardSnapshot)
        {
            // Input is turned off before the discs are replaced, so no click lands on a board that
            // is being rebuilt.
            this.turnFlow.DisarmSilent();
            this.board.SyncSnapshot(boardSnapshot);
            Debug.Log("[BoardView] 盤スナップショット同期完了");
        }

        /// <summary>
        /// 対戦相手交代を表示する。
        /// </summary>
        public void PlayOpponentSwap(string newOpponentName, System.Action onDone)
        {
            this.swapDisplay.Show(newOpponentName, onDone);
        }
    }
}
