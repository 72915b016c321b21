/*
 * Maps the Draw phase's timed presentation events onto paired feedback players, with one begin
 * player and one end player for each of four steps: the post-deal pause, the card-select intro
 * badge, the draw button reveal and per-seat draw turns. Every handler logs the event and plays
 * its player, and no state is kept between events. The order of the feedbacks therefore comes
 * entirely from the order in which the events are published.
 */
using MoreMountains.Feedbacks;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views.StateComponents
{
    [AddComponentMenu("Poker/State Components/Draw/Draw Presentation State")]
    public sealed class DrawPresentationStateComponent : StateComponentBase
    {
        [Header("MMF Feedbacks — PostDealDelay")]
        [SerializeField] private MMF_Player mmfOnPostDealDelayBegin;
        [SerializeField] private MMF_Player mmfOnPostDealDelayEnd;

        [Header("MMF Feedbacks — CardSelectIntro Badge")]
        [SerializeField] private MMF_Player mmfOnCardSelectIntroBegin;
        [SerializeField] private MMF_Player mmfOnCardSelectIntroEnd;

        [Header("MMF Feedbacks — DrawButton Reveal")]
        [SerializeField] private MMF_Player mmfOnDrawButtonRevealBegin;
        [SerializeField] private MMF_Player mmfOnDrawButtonRevealEnd;

        [Header("MMF Feedbacks — DrawTurn (sequential mode)")]
        [SerializeField] private MMF_Player mmfOnDrawTurnBegin;
        [SerializeField] private MMF_Player mmfOnDrawTurnEnd;

        protected override void SubscribeAll()
        {
            // ── PostDealDelay ──
            Subscribe<PostDealDelayBegin>(ev =>
            {
                // Seconds is only written to the log and is not passed to the player, so the
                // player's own settings decide how long the feedback runs. With Seconds = 2 the
                // log reads PostDealDelayBegin 2s.
                Log($"PostDealDelayBegin {ev.Seconds}s");
                SafePlay(mmfOnPostDealDelayBegin);
            });
            Subscribe<PostDealDelayEnd>(_ =>
            {
                Log("PostDealDelayEnd");
                SafePlay(mmfOnPostDealDelayEnd);
            });

            // ── CardSelectIntro badge ──
            Subscribe<CardSelectIntroBegin>(ev =>
            {
                // DurationSec, like DelaySeconds below, is used for the log line only.
                Log($"CardSelectIntroBegin {ev.DurationSec}s");
                SafePlay(mmfOnCardSelectIntroBegin);
            });
            Subscribe<CardSelectIntroEnd>(_ =>
            {
                Log("CardSelectIntroEnd");
                SafePlay(mmfOnCardSelectIntroEnd);
            });

            // ── DrawButton reveal animation ──
            Subscribe<DrawButtonRevealBegin>(ev =>
            {
                Log($"DrawButtonRevealBegin {ev.DelaySeconds}s");
                SafePlay(mmfOnDrawButtonRevealBegin);
            });
            Subscribe<DrawButtonRevealEnd>(_ =>
            {
                Log("DrawButtonRevealEnd");
                SafePlay(mmfOnDrawButtonRevealEnd);
            });

            // ── DrawTurn animation (sequential mode only) ──
            Subscribe<DrawTurnBegin>(ev =>
            {
                // The seat is only logged, so with several seats the same begin and end players
                // replay once per turn.
                Log($"DrawTurnBegin s{ev.Seat}");
                SafePlay(mmfOnDrawTurnBegin);
            });
            Subscribe<DrawTurnEnd>(ev =>
            {
                Log($"DrawTurnEnd s{ev.Seat}");
                SafePlay(mmfOnDrawTurnEnd);
            });
        }
    }
}
