/*
 * Plays begin and end feedbacks for three timed pauses in the showdown: before the hand rank,
 * before the win/lose result and before the chips move. Each handler logs the event, plays one
 * player and keeps no state. The pause lengths come from the events and are only written to the
 * log, so the players' own settings decide how long each feedback runs.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Showdown/Showdown Presentation State")]
    public sealed class ShowdownPresentationStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — PreHandRankDelay")]
        [SerializeField] private MMF_Player mmfOnPreHandRankDelayBegin;
        [SerializeField] private MMF_Player mmfOnPreHandRankDelayEnd;

        [Header("MMF Feedbacks — PreWinLoseDelay")]
        [SerializeField] private MMF_Player mmfOnPreWinLoseDelayBegin;
        [SerializeField] private MMF_Player mmfOnPreWinLoseDelayEnd;

        [Header("MMF Feedbacks — PreChipMoveDelay")]
        [SerializeField] private MMF_Player mmfOnPreChipMoveDelayBegin;
        [SerializeField] private MMF_Player mmfOnPreChipMoveDelayEnd;

        protected override void SubscribeAll()
        {
            // ── PreHandRankDelay ──
            Subscribe<PreHandRankDelayBegin>(ev =>
            {
                // With Seconds = 2 the log reads PreHandRankDelayBegin 2s; the value is not passed
                // to the player.
                Log($"PreHandRankDelayBegin {ev.Seconds}s");
                SafePlay(mmfOnPreHandRankDelayBegin);
            });
            // End handlers ignore the event payload and are paired with begins only by event type,
            // so an End that arrives without a Begin still plays its player.
            Subscribe<PreHandRankDelayEnd>(_ =>
            {
                Log("PreHandRankDelayEnd");
                SafePlay(mmfOnPreHandRankDelayEnd);
            });

            // ── PreWinLoseDelay ──
            Subscribe<PreWinLoseDelayBegin>(ev =>
            {
                Log($"PreWinLoseDelayBegin {ev.Seconds}s");
                SafePlay(mmfOnPreWinLoseDelayBegin);
            });
            Subscribe<PreWinLoseDelayEnd>(_ =>
            {
                Log("PreWinLoseDelayEnd");
                SafePlay(mmfOnPreWinLoseDelayEnd);
            });

            // ── PreChipMoveDelay ──
            Subscribe<PreChipMoveDelayBegin>(ev =>
            {
                Log($"PreChipMoveDelayBegin {ev.Seconds}s");
                SafePlay(mmfOnPreChipMoveDelayBegin);
            });
            Subscribe<PreChipMoveDelayEnd>(_ =>
            {
                Log("PreChipMoveDelayEnd");
                SafePlay(mmfOnPreChipMoveDelayEnd);
            });
        }
    }
}
