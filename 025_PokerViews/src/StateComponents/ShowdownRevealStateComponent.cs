/*
 * Plays feedbacks through the showdown's card reveal: the showdown's begin and end, each seat's
 * reveal begin and end, and the duel badge. Each handler logs the event details and plays one
 * player, with no shared state. The order of the feedbacks follows the order of the published
 * events.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Showdown/Showdown Reveal State")]
    public sealed class ShowdownRevealStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks")]
        [SerializeField] private MMF_Player mmfOnShowdownBegin;
        [SerializeField] private MMF_Player mmfOnRevealBegin;
        [SerializeField] private MMF_Player mmfOnRevealEnd;
        [SerializeField] private MMF_Player mmfOnShowdownEnd;
        [SerializeField] private MMF_Player mmfOnDuelBadgeBegin;
        [SerializeField] private MMF_Player mmfOnDuelBadgeEnd;

        protected override void SubscribeAll()
        {
            Subscribe<ShowdownBegin>(ev =>
            {
                // A null ActiveSeats becomes an empty array, so seats {0, 3} log as active=[0,3]
                // and null logs as active=[].
                Log($"ShowdownBegin active=[" + string.Join(",", ev.ActiveSeats ?? new int[0]) + "]");
                SafePlay(mmfOnShowdownBegin);
            });
            Subscribe<ShowdownEnd>(_ =>
            {
                Log("ShowdownEnd");
                SafePlay(mmfOnShowdownEnd);
            });

            Subscribe<RevealBegin>(ev =>
            {
                Log($"RevealBegin s{ev.Seat}");
                SafePlay(mmfOnRevealBegin);
            });
            Subscribe<RevealEnd>(ev =>
            {
                // Seat and hand rank are only logged; every seat's reveal replays the same two
                // players.
                Log($"RevealEnd s{ev.Seat} {ev.HandRank}");
                SafePlay(mmfOnRevealEnd);
            });
            Subscribe<DuelBadgeBegin>(ev =>
            {
                Log($"DuelBadgeBegin {ev.DurationSec}s");
                SafePlay(mmfOnDuelBadgeBegin);
            });
            Subscribe<DuelBadgeEnd>(_ =>
            {
                Log("DuelBadgeEnd");
                SafePlay(mmfOnDuelBadgeEnd);
            });
        }
    }
}
