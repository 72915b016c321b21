/*
 * Plays one move confirmed by the server: one new disc drops in and each captured disc flips. A
 * pending counter tracks all the animations. Checks run before any state changes, so a rejected
 * move leaves nothing altered. While a chain is running, further moves are refused. When the last
 * animation reports back, the chain-end events and TurnEnd are published. Cancel drops the chain
 * and settles the discs.
 */
using System.Collections.Generic;
using Reversi.Adapters.Fsm;
using Reversi.Logic;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// サーバー確定の着手 1 件を演出する (石の配置 → 反転チェーン) と、
    /// playing 退場時の演出中断。連鎖中の着手や盤と食い違う着手は受け付けず false を返す。
    /// </summary>
    public sealed class PlayingPlaceFlowStateComponent : StateComponentBase
    {
        /// <summary>
        /// Number of animations not yet finished. It counts one drop plus one per flip.
        /// </summary>
        private int pending;
        /// <summary>
        /// True from acceptance until the last animation reports back or Cancel runs. While true,
        /// Run refuses new moves.
        /// </summary>
        private bool chainActive;
        private int chainCell;
        private DiscColor chainColor;
        private int chainFlipCount;

        protected override void OnBind()
        {
        }

        public bool Run(int cell, int color, IReadOnlyList<int> flips)
        {
            BoardView board = this.Presenter.Board;
            if (this.chainActive)
            {
                // 連鎖中の着手は受け付けない。
                return false;
            }

            // 配置先に既に石がある場合、または反転対象の実体が盤に無い場合は何もしない。
            if (board.DiscAt(cell) != null)
            {
                // The target cell is already occupied, so nothing is published and nothing
                // changes.
                return false;
            }

            List<DiscView> targets = new List<DiscView>(flips.Count);
            for (int i = 0; i < flips.Count; i++)
            {
                DiscView target = board.DiscAt(flips[i]);
                if (target == null)
                {
                    // A captured cell has no disc, so the whole move is rejected before any state
                    // or event changes.
                    return false;
                }

                targets.Add(target);
            }

            this.chainActive = true;
            this.chainCell = cell;
            this.chainColor = ToDiscColor(color);
            this.chainFlipCount = targets.Count;
            // Turn input is closed, with its end event, before the hints are removed and the
            // animations start.
            this.GetComponent<PlayingTurnFlowStateComponent>()?.CloseWithEnd();
            board.ClearHints();

            this.Bus.Publish(new DiscPlaceBegin(this.chainCell, this.chainColor));
            if (this.chainFlipCount > 0)
            {
                // A move with no captures publishes neither FlipChainBegin nor FlipChainEnd.
                this.Bus.Publish(new FlipChainBegin(this.chainFlipCount));
            }

            this.Bus.Publish(new MoveApplied(this.chainCell, this.chainColor, this.chainFlipCount));

            // For example, a move that captures 3 discs sets pending to 4. The fourth callback
            // ends the chain.
            this.pending = 1 + this.chainFlipCount;
            // SpawnDisc always creates a new disc here, because an occupied cell was rejected
            // above. Its callback therefore runs later, not inline.
            board.SpawnDisc(cell, this.chainColor, () =>
            {
                this.Bus.Publish(new DiscPlaceEnd(this.chainCell, this.chainColor));
                this.OnPieceSettled();
            });
            foreach (DiscView target in targets)
            {
                // Copied into a local so each callback reports its own cell.
                int flipCell = target.Cell;
                this.Bus.Publish(new DiscFlipBegin(flipCell));
                target.PlayFlip(() =>
                {
                    this.Bus.Publish(new DiscFlipEnd(flipCell));
                    this.OnPieceSettled();
                });
            }

            return true;
        }

        /// <summary>
        /// 進行中の連鎖を打ち切り、盤の石を確定状態にする。
        /// </summary>
        public void Cancel()
        {
            this.chainActive = false;
            this.pending = 0;
            // Settling stops the running coroutines, so their callbacks never arrive. The
            // chainActive guard in OnPieceSettled covers any that still do.
            this.Presenter.Board.SettleAllDiscs();
        }

        private void OnPieceSettled()
        {
            // Callbacks that arrive after Cancel are ignored.
            if (!this.chainActive)
            {
                return;
            }

            this.pending--;
            if (this.pending > 0)
            {
                return;
            }

            // chainActive is cleared before the end events, so a handler of TurnEnd can already
            // call Run.
            this.chainActive = false;
            if (this.chainFlipCount > 0)
            {
                this.Bus.Publish(new FlipChainEnd(this.chainFlipCount));
            }

            this.Bus.Publish(new TurnEnd(this.chainColor, false));
        }
    }
}
