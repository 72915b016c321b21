/*
 * Ends a game by three routes: WinCheck for a colour group fully pocketed, JudgeEightBall for the
 * black ball, and LoseCheck for the player on turn. Every route ends in Finish, which stores the
 * result on the context, raises GameWon or GameLost, and requests the Win or Lose phase. Seat 0 is
 * the "you" side. In SinglePlayer, LocalWon follows seat 0's result. In other modes LocalWon is
 * set true and only the label names the winner.
 */
using Billiards.Adapters;

namespace ArcadePool3D.Flow.Rules
{
    /// <summary>
    /// 勝敗判定。結果は Win/Lose イベントとフェーズへ遷移させ、勝者ラベル + LocalWon を ctx に格納する。
    /// </summary>
    public class OutcomeResolver
    {
        /// <summary>どちらかの色が 7 球すべて落ちたかを判定する。</summary>
        public void WinCheck(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            bool single = gc.m_Data.m_GameMode == "SinglePlayer";

            // Stripes are checked first, so if both counts have reached 7 the stripe result is
            // used.
            if (gc.m_StripeInHole == 7)
            {
                ResolveByColor(ctx, single, firstPlayerCleared: gc.m_1stPlayer == "Stripe");
                return;
            }

            if (gc.m_SolidsInHole == 7)
            {
                ResolveByColor(ctx, single, firstPlayerCleared: gc.m_1stPlayer == "Solid");
            }
        }

        /// <summary>8 球が落ちたとき: 打った側が自分の色を 7 球落とし済み かつ 白球を落としていなければ打った側の勝ち、そうでなければ負け。</summary>
        public void JudgeEightBall(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            bool single = gc.m_Data.m_GameMode == "SinglePlayer";
            string currentColor = gc.m_Turn == 0 ? gc.m_1stPlayer : gc.m_2ndPlayer;

            // A colour that is not yet assigned counts as 0 cleared, so the shot cannot be
            // legitimate.
            int currentCleared = currentColor == "Stripe" ? gc.m_StripeInHole : (currentColor == "Solid" ? gc.m_SolidsInHole : 0);
            bool shotLegit = !(currentCleared < 7) && !gc.m_HoledWhite;

            // Seat 0 wins either by its own legitimate shot or by an illegitimate shot from seat
            // 1. For example, seat 1 on turn with 5 stripes down gives shotLegit false, and (false
            // == false) gives true.
            bool localWon = (gc.m_Turn == 0) == shotLegit;
            if (single)
            {
                Finish(ctx, localWon, localWon ? L10n.T("you") : L10n.T("opponent"));
                return;
            }

            // PvP: 結果は常に Win 扱いにし、勝者をラベルで示す。
            Finish(ctx, localWon: true, localWon ? L10n.T("you") : L10n.T("opponent"));
        }

        /// <summary>反則負けの判定: 現在の手番側の負けとする。</summary>
        public void LoseCheck(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            bool single = gc.m_Data.m_GameMode == "SinglePlayer";

            if (single)
            {
                if (gc.m_Turn == 0)
                    Finish(ctx, false, L10n.T("opponent"));
                else
                    Finish(ctx, true, L10n.T("you"));
                return;
            }

            // PvP: 結果は常に Win 扱いにし、手番でない側を勝者ラベルにする。
            string winner = gc.m_Turn == 0 ? L10n.T("opponent") : L10n.T("you");
            Finish(ctx, localWon: true, winnerLabel: winner);
        }

        private void ResolveByColor(GameContext ctx, bool single, bool firstPlayerCleared)
        {
            // 1st プレイヤーが自分の色を落とし切っていれば 1st プレイヤーの勝ち。
            if (single)
            {
                if (firstPlayerCleared)
                    Finish(ctx, true, L10n.T("you"));
                else
                    Finish(ctx, false, L10n.T("opponent"));
                return;
            }

            // PvP: 結果は常に Win 扱いにし、勝者をラベルで示す。
            Finish(ctx, localWon: true, firstPlayerCleared ? L10n.T("you") : L10n.T("opponent"));
        }

        private void Finish(GameContext ctx, bool localWon, string winnerLabel)
        {
            ctx.LocalWon = localWon;
            ctx.WinnerLabel = winnerLabel;
            // A null Fsm is skipped, but the phase request is still made.
            ctx.Control.Fsm?.Raise(localWon ? BilliardsEventKey.GameWon : BilliardsEventKey.GameLost);
            ctx.Control.RequestPhase(localWon ? BilliardPhase.Win : BilliardPhase.Lose);
        }
    }
}
