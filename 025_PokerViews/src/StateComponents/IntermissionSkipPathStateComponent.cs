/*
 * On entering Intermission, checks whether the round got there without passing through Showdown
 * and plays a skip-path feedback if so. It reads the state machine's LastExitedPhase and does not
 * track phases itself. The check therefore depends on that value already naming the phase just
 * exited when PhaseEnter(Intermission) is handled.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Intermission/Intermission SkipPath State")]
    public sealed class IntermissionSkipPathStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — Skip-path Indicators")]
        [Tooltip("Showdown phase が skip された (= Bet→Intermission 直行) 時にだけ発火する MMF。LastExitedPhase != Showdown で gate される。")]
        [SerializeField] private MMF_Player mmfOnSkipPathEnter;
        [Tooltip("Skip path で publish された ShowdownEnd (= reveal chain 完了)。")]
        [SerializeField] private MMF_Player mmfOnSkipPathShowdownEnd;

        protected override void SubscribeAll()
        {
            Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != RoundPhase.Intermission) return;
                // PhaseEnter(Intermission) の直前の phase が Showdown でなかったら skip path。
                if (fsm != null && fsm.LastExitedPhase != RoundPhase.Showdown)
                {
                    Log($"SkipPath detected (LastExitedPhase={fsm.LastExitedPhase})");
                    SafePlay(mmfOnSkipPathEnter);
                }
            });

            // skip path の場合の ShowdownEnd event (= reveal chain 完了)。
            Subscribe<ShowdownEnd>(_ =>
            {
                // Uses the same LastExitedPhase test as the enter handler, read at the moment
                // ShowdownEnd is handled.
                if (fsm != null && fsm.LastExitedPhase != RoundPhase.Showdown)
                {
                    Log("ShowdownEnd via skip path");
                    SafePlay(mmfOnSkipPathShowdownEnd);
                }
            });
        }
    }
}
