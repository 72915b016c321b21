/*
 * Runs after each shot to update seat colours, fouls and the turn. It reads GameControl's
 * cumulative pocketed counts and its per-shot holed flags. Resolve picks the branch,
 * SetPlayerColor assigns colours once, and CheckForFoul handles pocketing the opponent's colour.
 * Every turn change goes through SwitchTurns, which raises TurnChanged.
 */
using Billiards.Adapters;
using UnityEngine;

namespace ArcadePool3D.Flow.Rules
{
    /// <summary>
    /// Solid/Stripe assignment after the first pocketed ball, fouls, and turn swap.
    /// </summary>
    public class TurnResolver
    {
        public void Resolve(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            int turnBefore = gc.m_Turn;

            // Until colours are set, any pocketed coloured ball (counted across shots) assigns
            // them. A scratch still passes the turn, and so does a shot that pockets nothing.
            if (gc.isFirstBall)
            {
                if (gc.m_StripeInHole > 0 || gc.m_SolidsInHole > 0)
                {
                    SetPlayerColor(ctx);
                    gc.isFirstBall = false;
                    if (gc.m_HoledWhite)
                    {
                        SwitchTurns(ctx);
                    }
                }
                else
                {
                    SwitchTurns(ctx);
                }
            }
            else
            {
                if (gc.m_HoledWhite)
                {
                    SwitchTurns(ctx);
                }

                // This is skipped after a scratch, which has already passed the turn above, so the
                // turn never switches twice in one shot.
                if((gc.m_HoledStripe || gc.m_HoledSolid) && !gc.m_HoledWhite)
                { 
                    CheckForFoul(ctx); 
                }

                if (!gc.m_HoledStripe && !gc.m_HoledSolid && !gc.m_HoledWhite)
                {
                    SwitchTurns(ctx);
                }
            }

            if (!gc.m_HoledWhite && (gc.m_HoledStripe || gc.m_HoledSolid))
            {
                // The turn is compared with its value at entry, so a foul switch inside
                // CheckForFoul suppresses PotContinue. In the first-ball branch, a pot without a
                // scratch also reaches this event.
                if (gc.m_Turn == turnBefore)
                    gc.Fsm?.Raise(BilliardsEventKey.PotContinue);
            }
        }

        public void SwitchTurns(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            gc.m_Turn = gc.m_Turn == 0 ? 1 : 0;
            gc.Fsm?.Raise(BilliardsEventKey.TurnChanged);
        }

        public void SetPlayerColor(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            // This is true when seat 0 shot, and seat 0 then takes the pocketed colour. Otherwise
            // seat 0 takes the other one: if seat 1 pots only stripes, m_1stPlayer becomes "Solid"
            // and m_2ndPlayer becomes "Stripe".
            bool assignCurrent = gc.m_Turn == 0;
            string firstColor;
            string secondColor;

            if (gc.m_StripeInHole > 0 && gc.m_SolidsInHole == 0)
            {
                firstColor = "Stripe";
                secondColor = "Solid";
            }
            else if (gc.m_SolidsInHole > 0 && gc.m_StripeInHole == 0)
            {
                firstColor = "Solid";
                secondColor = "Stripe";
            }
            else if (gc.m_SolidsInHole > 0 && gc.m_StripeInHole > 0)
            {
                // With both colours down, the int overload returns 0 or 1, which acts as a coin
                // flip for the shooter's colour.
                if (Random.Range(0, 2) == 0)
                {
                    firstColor = "Solid";
                    secondColor = "Stripe";
                }
                else
                {
                    firstColor = "Stripe";
                    secondColor = "Solid";
                }
            }
            else
            {
                // With nothing pocketed, the colours stay unset and ColorAssigned is not raised.
                return;
            }

            if (assignCurrent)
            {
                gc.m_1stPlayer = firstColor;
                gc.m_2ndPlayer = secondColor;
            }
            else
            {
                gc.m_1stPlayer = secondColor;
                gc.m_2ndPlayer = firstColor;
            }

            gc.Fsm?.Raise(BilliardsEventKey.ColorAssigned);
        }

        public void CheckForFoul(GameContext ctx)
        {
            GameControl gc = ctx.Control;
            // A colour that is not yet assigned matches neither check, so no foul can happen
            // before assignment.
            string currentColor = gc.m_Turn == 0 ? gc.m_1stPlayer : gc.m_2ndPlayer;

            if (currentColor == "Stripe" && gc.m_HoledSolid)
            {
                gc.Fsm?.Raise(BilliardsEventKey.Foul);
                SwitchTurns(ctx);
                // The return prevents a second switch. Pocketing your own colour and the
                // opponent's in one shot is still a foul.
                return;
            }

            if (currentColor == "Solid" && gc.m_HoledStripe)
            {
                gc.Fsm?.Raise(BilliardsEventKey.Foul);
                SwitchTurns(ctx);
            }
        }
    }
}
