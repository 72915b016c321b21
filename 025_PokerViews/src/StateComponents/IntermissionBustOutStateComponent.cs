/*
 * Plays a feedback when a seat's bust-out begins and another when it ends. The seat number goes
 * only to the log, so the same two players run for whichever seat busts, and several bust-outs
 * replay them in turn.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Intermission/Intermission BustOut State")]
    public sealed class IntermissionBustOutStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [SerializeField] private MMF_Player mmfOnBustOutBegin;
        [SerializeField] private MMF_Player mmfOnBustOutEnd;

        protected override void SubscribeAll()
        {
            Subscribe<BustOutBegin>(ev =>
            {
                Log($"BustOutBegin s{ev.Seat}");
                SafePlay(mmfOnBustOutBegin);
            });

            Subscribe<BustOutEnd>(ev =>
            {
                Log($"BustOutEnd s{ev.Seat}");
                SafePlay(mmfOnBustOutEnd);
            });
        }
    }
}
