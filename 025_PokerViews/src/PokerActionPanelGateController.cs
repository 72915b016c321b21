/*
 * Keeps the gate flags that decide when the local player's draw and bet controls may be shown or
 * pressed, driven entirely by events on the session's event bus. Bind subscribes handlers that
 * reveal panels on the local seat's turn events. Other handlers raise the "other seat animating"
 * flags on other seats' discard, replace and chip-placement events, and a refcount tracks open
 * center-badge intervals. The flags are cleared either at once or after a delay run as a coroutine
 * on the injected host, and entering the Dealing phase resets all state. Callers read the public
 * properties; no UI is touched here.
 */
#pragma warning disable IDE0005, IDE0044
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Minigame.Shell;
using Poker.Adapters;
using Poker.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Views
{
    /// <summary>
    /// ドロー / ベット系ボタンのリビール状態機を扱う制御クラス。
    /// Adapter イベント（DrawTurnBegin/End, BetTurnBegin/End, DrawSelectBegin/End, ChipPlaceAnim*, DrawDiscard/Replace,
    /// StartIntro/CardSelectIntro/BetTimeIntro/DuelBadge/HandRankReveal, PhaseEnter）を購読し、
    /// 「自分の手番でだけ Draw / Bet panel を見せる」「相手のアニメ完了後にゲートを開ける」
    /// 「センターバッジ表示中は Submit を隠す」判定を保守する。
    ///
    /// アニメ Delay は MonoBehaviour の <c>StartCoroutine</c> を介して走るため、
    /// 呼び出し側から注入された <c>coroutineHost</c> でホストする。
    /// </summary>
    public sealed class PokerActionPanelGateController : IDisposable
    {
        /// <summary>
        /// Runs the delayed clears; when it is null, every clear happens immediately and the
        /// BetTurnEnd check for other seats is skipped.
        /// </summary>
        readonly MonoBehaviour coroutineHost;
        /// <summary>
        /// This delay applies before clearing either of the other-seat flags, not only the draw
        /// flag; zero or less means the clear is immediate.
        /// </summary>
        readonly float drawButtonTransitionDelaySec;
        readonly List<IDisposable> busSubs = new(32);
        /// <summary>
        /// Other seats whose replace animation has begun but not ended; the draw gate clears only
        /// once this set is empty.
        /// </summary>
        readonly HashSet<int> drawReplaceExpected = new();
        /// <summary>
        /// Other seats with a chip animation in progress, checked one frame after their BetTurnEnd.
        /// </summary>
        readonly HashSet<int> otherSeatChipAnimInFlight = new();
        IGameSession session;

        public bool DrawButtonRevealed   { get; private set; }
        public bool BetButtonRevealed    { get; private set; }
        public bool OtherSeatDrawAnimInFlight { get; private set; }
        public bool OtherSeatBetAnimInFlight  { get; private set; }
        /// <summary>
        /// Number of open center-badge intervals; it is clamped so it never drops below zero.
        /// </summary>
        public int  ActiveCenterBadgeCount    { get; private set; }

        public bool IsCenterBadgeShowing => ActiveCenterBadgeCount > 0;

        public PokerActionPanelGateController(MonoBehaviour coroutineHost, float drawButtonTransitionDelaySec)
        {
            this.coroutineHost = coroutineHost;
            this.drawButtonTransitionDelaySec = drawButtonTransitionDelaySec;
        }

        public void Bind(IGameSession session)
        {
            this.session = session;
            // Dropping the earlier subscriptions before subscribing again means a rebind never
            // leaves two sets of handlers active.
            Dispose();
            if (session?.EventBus == null) return;
            var bus = session.EventBus;
            // 自分の手番開始でパネルを見せる。
            busSubs.Add(bus.Subscribe<DrawTurnBegin>(ev =>
            {
                if (session != null && ev.Seat == session.MySeatIndex) DrawButtonRevealed = true;
            }));
            busSubs.Add(bus.Subscribe<DrawTurnEnd>(ev =>
            {
                if (session != null && ev.Seat == session.MySeatIndex) DrawButtonRevealed = false;
            }));
            busSubs.Add(bus.Subscribe<BetTurnBegin>(ev =>
            {
                if (session != null && ev.Seat == session.MySeatIndex) BetButtonRevealed = true;
            }));
            busSubs.Add(bus.Subscribe<BetTurnEnd>(ev =>
            {
                if (session != null && ev.Seat == session.MySeatIndex) BetButtonRevealed = false;
            }));
            // 他席 Draw アニメ中の自分の HOLD/DRAW 押下禁止ゲート
            busSubs.Add(bus.Subscribe<DrawDiscardBegin>(ev =>
            {
                // Set by a discard start. It is cleared only when a replace end empties the
                // expected set, or when a discard end arrives for a seat with a zero discard mask.
                if (session != null && ev.Seat != session.MySeatIndex) OtherSeatDrawAnimInFlight = true;
            }));
            busSubs.Add(bus.Subscribe<DrawReplaceBegin>(ev =>
            {
                if (session != null && ev.Seat != session.MySeatIndex) drawReplaceExpected.Add(ev.Seat);
            }));
            busSubs.Add(bus.Subscribe<DrawReplaceEnd>(ev =>
            {
                if (session != null && ev.Seat != session.MySeatIndex)
                {
                    drawReplaceExpected.Remove(ev.Seat);
                    // Example: seats 1 and 2 begin replacing; seat 1 ending leaves {2}, so the
                    // gate stays up until seat 2 ends.
                    if (drawReplaceExpected.Count == 0)
                        ScheduleClearGate(ev.Seat, "DrawReplaceEnd", v => OtherSeatDrawAnimInFlight = v, nameof(OtherSeatDrawAnimInFlight));
                }
            }));
            busSubs.Add(bus.Subscribe<DrawDiscardEnd>(ev =>
            {
                // A zero discard mask (a stay) clears the gate here, because this path does not
                // wait for replace events.
                if (session != null && ev.Seat != session.MySeatIndex && ResolveOtherDiscardMask(ev.Seat) == 0)
                    ScheduleClearGate(ev.Seat, "DrawDiscardEnd STAY (mask=0)", v => OtherSeatDrawAnimInFlight = v, nameof(OtherSeatDrawAnimInFlight));
            }));
            // 他席 Bet アニメ中の自分の RAISE / ALL.IN 押下禁止ゲート
            busSubs.Add(bus.Subscribe<ChipPlaceAnimBegin>(ev =>
            {
                if (session != null && ev.Seat != session.MySeatIndex)
                {
                    // A chip animation from any single seat raises the shared bet gate.
                    OtherSeatBetAnimInFlight = true;
                    otherSeatChipAnimInFlight.Add(ev.Seat);
                }
            }));
            busSubs.Add(bus.Subscribe<ChipPlaceAnimEnd>(ev =>
            {
                if (session != null && ev.Seat != session.MySeatIndex)
                {
                    otherSeatChipAnimInFlight.Remove(ev.Seat);
                    // The clear is scheduled on each chip end, without checking whether other
                    // seats remain in the set.
                    ScheduleClearGate(ev.Seat, "ChipPlaceAnimEnd", v => OtherSeatBetAnimInFlight = v, nameof(OtherSeatBetAnimInFlight));
                }
            }));
            // A second BetTurnEnd subscription, this one for other seats; the local seat's turn
            // end is handled by the earlier one.
            busSubs.Add(bus.Subscribe<BetTurnEnd>(ev =>
            {
                if (session != null && ev.Seat != session.MySeatIndex && coroutineHost != null)
                    coroutineHost.StartCoroutine(BetTurnEndCheckFoldButtonGate(ev.Seat));
            }));
            // Selection begin and end drive the same draw flag as the draw turn events, so the
            // most recent of those four events decides its value.
            busSubs.Add(bus.Subscribe<DrawSelectBegin>(ev =>
            {
                if (session != null && ev.Seat == session.MySeatIndex) DrawButtonRevealed = true;
            }));
            busSubs.Add(bus.Subscribe<DrawSelectEnd>(ev =>
            {
                if (session != null && ev.Seat == session.MySeatIndex) DrawButtonRevealed = false;
            }));

            // Submit ボタンを隠す中央バッジ表示区間の refcount。
            SubscribeCenterBadgePair<StartIntroBegin, StartIntroEnd>(bus, "StartIntro");
            SubscribeCenterBadgePair<CardSelectIntroBegin, CardSelectIntroEnd>(bus, "CardSelectIntro");
            SubscribeCenterBadgePair<BetTimeIntroBegin, BetTimeIntroEnd>(bus, "BetTimeIntro");
            SubscribeCenterBadgePair<DuelBadgeBegin, DuelBadgeEnd>(bus, "DuelBadge");
            SubscribeCenterBadgePair<HandRankRevealBegin, HandRankRevealEnd>(bus, "HandRankReveal");

            // Dealing resets every flag, counter and set for the new hand. Draw and Bet each hide
            // the other phase's button, Showdown and Intermission hide both, and any other phase
            // changes nothing.
            busSubs.Add(bus.Subscribe<PhaseEnter>(ev =>
            {
                switch (ev.Phase)
                {
                    case RoundPhase.Dealing:
                        DrawButtonRevealed = false;
                        BetButtonRevealed = false;
                        OtherSeatDrawAnimInFlight = false;
                        OtherSeatBetAnimInFlight = false;
                        ActiveCenterBadgeCount = 0;
                        drawReplaceExpected.Clear();
                        otherSeatChipAnimInFlight.Clear();
                        break;
                    case RoundPhase.Draw:
                        BetButtonRevealed = false;
                        break;
                    case RoundPhase.Bet:
                        DrawButtonRevealed = false;
                        break;
                    case RoundPhase.Showdown:
                    case RoundPhase.Intermission:
                        DrawButtonRevealed = false;
                        BetButtonRevealed = false;
                        break;
                }
            }));
        }

        /// <summary>
        /// Pairs a begin event with an end event as a refcount, so overlapping badges keep Submit
        /// hidden until the last one ends.
        /// </summary>
        void SubscribeCenterBadgePair<TBegin, TEnd>(PokerEventBus bus, string name)
            where TBegin : struct where TEnd : struct
        {
            busSubs.Add(bus.Subscribe<TBegin>(_ => { ActiveCenterBadgeCount++; }));
            // Clamped at zero, so an end with no matching begin (for example, one arriving after
            // the Dealing reset zeroed the count) cannot drive it negative.
            busSubs.Add(bus.Subscribe<TEnd>(_ => { ActiveCenterBadgeCount = Math.Max(0, ActiveCenterBadgeCount - 1); }));
        }

        byte ResolveOtherDiscardMask(int seat)
        {
            // Returns 0 when there is no player list or no player at that seat; the discard-end
            // handler reads 0 as a stay.
            if (session?.OtherPlayers == null) return 0;
            foreach (var p in session.OtherPlayers)
                if (p.SeatIndex == seat) return p.DiscardMask;
            return 0;
        }

        // OtherSeatDrawAnimInFlight / OtherSeatBetAnimInFlight の false 化を
        // drawButtonTransitionDelaySec（> 0 のとき）だけディレイさせる。
        // delay <= 0 または coroutineHost が無いときは即時 false。
        void ScheduleClearGate(int seat, string reason, Action<bool> setter, string flagName)
        {
            // The setter lambda decides which flag gets cleared, so one scheduler serves both
            // gates.
            if (drawButtonTransitionDelaySec > 0f && coroutineHost != null)
            {
                coroutineHost.StartCoroutine(
                    ClearGateAfterDelay(drawButtonTransitionDelaySec, seat, reason, setter, flagName));
            }
            else
            {
                setter(false);
            }
        }

        IEnumerator ClearGateAfterDelay(float delaySec, int seat, string reason, Action<bool> setter, string flagName)
        {
            // The wait uses scaled time, unlike the validator's timer; a clear that is already
            // scheduled still runs after a Dealing reset or a rebind.
            yield return new WaitForSeconds(delaySec);
            setter(false);
        }

        IEnumerator BetTurnEndCheckFoldButtonGate(int otherSeat)
        {
            // Raises the bet gate at once, then waits one frame so that a ChipPlaceAnimBegin
            // raised right after the turn end can add the seat first. If no such event arrived, as
            // with a check or fold, the gate is scheduled to clear.
            OtherSeatBetAnimInFlight = true;
            yield return null;
            if (!otherSeatChipAnimInFlight.Contains(otherSeat))
            {
                ScheduleClearGate(otherSeat, "BetTurnEnd CHECK/FOLD synth", v => OtherSeatBetAnimInFlight = v, nameof(OtherSeatBetAnimInFlight));
            }
        }

        public void Dispose()
        {
            // Null entries are skipped, and clearing the list lets Bind refill it; coroutines that
            // are already running are not stopped here.
            for (int i = 0; i < busSubs.Count; i++) busSubs[i]?.Dispose();
            busSubs.Clear();
        }
    }
}
#pragma warning restore IDE0005, IDE0044
