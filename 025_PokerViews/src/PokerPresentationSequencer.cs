/*
 * Drives the presentation timeline of a poker round by publishing paired Begin/End events onto a
 * PokerEventBus in a fixed order. Bind subscribes the handlers. PhaseEnter, DealEnd, ShowdownBegin
 * and RevealEnd each start one coroutine chain (round start, draw intro, bet intro, duel badge or
 * showdown tail), and each chain alternates timed delays with waits on End events published by
 * views. Per-seat HashSets track animations that have begun but not ended, and boolean flags
 * record which badge End events have arrived. Each wait ends on its event or on a timeout, and the
 * sequencer publishes the End itself when the timeout wins. Rebinding or destroying the object
 * disposes the subscriptions and stops every chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Minigame.Shell.Fsm;
using Poker.Adapters;
using Poker.Adapters.Fsm;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// Holds no round data of its own; it only observes bus events and session phase, and turns
    /// them into ordered presentation events plus one FSM notification.
    /// </summary>
    public sealed class PokerPresentationSequencer : MonoBehaviour
    {
        /// <summary>
        /// Padding between stages. Most are published as a Begin event carrying the seconds, then a
        /// wait, then the End, so views can animate against the same value.
        /// </summary>
        [Header("Delay seconds")]
        [Tooltip("マッチング表示終了 → スタート演出 までの待ち")]
        [SerializeField] private float postMatchingDelaySec = 1.0f;
        [Tooltip("スタート演出終了 → カード配布開始 までの待ち (= スタート演出 End の余韻、2026-05-23 v2: 3s → 1s に短縮、計 3s)")]
        [SerializeField] private float preDealDelaySec = 1.0f;
        [Tooltip("配り終わり → CardSelect 表示 までの待ち")]
        [SerializeField] private float postDealDelaySec = 1.0f;
        [Tooltip("CardSelect 表示終了 → DRAW ボタン出現 までの待ち (= 交換演出 End の余韻、2026-05-23 v2: 3s → 1s に短縮、計 3s)")]
        [SerializeField] private float drawButtonRevealDelaySec = 1.0f;
        [Tooltip("BetTime 表示終了 → 勝負/降りるボタン出現 までの待ち (= bet 演出 End の余韻、2026-05-23 v2: 3s → 1s に短縮、計 3s)")]
        [SerializeField] private float betButtonRevealDelaySec = 1.0f;
        [Tooltip("カード reveal 終了 → 役表示 までの待ち。2026-05-23: 1.0→0.5s に短縮 (server INTERMISSION_SECONDS=5s 内に tail chain 全完了させるため)")]
        [SerializeField] private float preHandRankDelaySec = 0.5f;
        [Tooltip("役表示終了 → WinLose 表示 までの待ち。2026-05-23: 2.0→0.5s に短縮")]
        [SerializeField] private float preWinLoseDelaySec = 0.5f;
        [Tooltip("WinLose 表示終了 → チップ移動 までの待ち。2026-05-23: 2.0→0.5s に短縮。2026-05-23 v3: 0.5→0.0s に追加短縮。理由: skip 経路で tail kick が ~0.9s 待つようになったため (=「全 RevealEnd を待ってから tail chain 開始」の Begin/End 原則準拠)、intermission 5s の最終末尾で PreChipMoveDelayEnd が PhaseExit(Intermission) に被って IsStillInIntermissionOrShowdown guard で End publish 漏れする問題に対処。0 にすると Begin/End が同フレーム発火するため guard race を完全に回避。skip 経路では chip は既に IntermissionOuter.FireShowdownEndAndPotChain で動いているので visual padding は不要。")]
        [SerializeField] private float preChipMoveDelaySec = 0f;
        [Tooltip("WinLoseRevealEnd → NotifyPotChainStart (= chip 飛行アニメ kick) までの追加余韻 (秒)。\nevent-driven End 観測直後に chip 移動を始めたければ 0、視覚余韻を入れたければ 0.2-0.5s。")]
        [SerializeField] private float postWinLoseGraceSec = 0f;
        /// <summary>
        /// Used by RunDuelBadgeChain after the duel badge: when this expires before every RevealEnd
        /// has arrived, the chain kicks the showdown tail itself.
        /// </summary>
        [Tooltip("Skip 経路で tail kick 前に RevealEnd 全受信を待つ最大時間 (safety timeout)。通常は flip 演出 ~1s で全完了するため 2s で十分。reveal が来ない異常系でも tail chain が必ず走る。")]
        [SerializeField] private float revealFallbackTimeoutSec = 2f;

        /// <summary>
        /// Each badge duration below is only an upper bound. The chain moves on as soon as the
        /// matching End event is seen, and publishes that End itself when this time runs out first.
        /// </summary>
        [Header("Intro / Badge display seconds (各 badge prefab の lifetime に合わせる)")]
        [Tooltip("StartIntro (Badge_Start) の表示時間 — End publish のタイミング基準。2026-05-23: 2.8 → 2.0 (要件「2 秒見せる」)")]
        [SerializeField] private float startIntroSec = 2.0f;
        [Tooltip("CardSelectIntro (Badge_CardSelect) の表示時間 (2026-05-23: 1.8 → 2.0 で start と統一)")]
        [SerializeField] private float cardSelectIntroSec = 2.0f;
        [Tooltip("BetTimeIntro (Badge_BetTime) の表示時間 (2026-05-23: 1.8 → 2.0 で start と統一)")]
        [SerializeField] private float betTimeIntroSec = 2.0f;
        [Tooltip("DuelBadge (Badge_Duel) の表示時間。2026-05-23: 1.8→1.0s (intermission 5s 内 fit)。2026-05-24 v2: 1.0→2.0s (ユーザー要望「2秒見せて」)。intermission 5s 内 fit のため、Director を DuelBadgeBegin trigger に変更して reveal を並走 kick。= DuelBadge 表示中に card flip も走り、t+2.0 で両方完了 → tail chain は 3s 残しで走る。")]
        [SerializeField] private float duelBadgeSec = 2.0f;
        [Tooltip("HandRankReveal (rank badge) の表示時間 — End publish のタイミング基準。2026-05-23: 2.0→1.0s (intermission 内 fit)")]
        [SerializeField] private float handRankRevealSec = 1.0f;
        /// <summary>
        /// If WinLoseRevealEnd is not seen within this many seconds,
        /// WaitForWinLoseRevealEndOrTimeout publishes it so the tail can reach the chip move.
        /// </summary>
        [Tooltip("WinLoseReveal の safety timeout (秒)。\n★ 2026-05-28 event-driven 化 (ユーザー要望「基本的にデュレーションというよりイベント受け取りで発火させて」):\n  本値は **fallback only** の安全タイムアウト。WinLoseRevealEnd は通常 prefab の MMF OnComplete から\n  BadgePrefabEndEmitter.EmitEnd() 経由で publish される。\n  prefab に emitter が wire されてない場合のみ、本 timeout で fallback publish される。\n  prefab の MMF lifetime が確実に < この値となるよう設定 (typical: 3〜5s 推奨)。")]
        [SerializeField] private float winLoseRevealSafetyTimeoutSec = 5.0f;

        /// <summary>
        /// These timeouts cap the per-seat set waits. When one expires, the wait logs the seats
        /// still pending and lets the chain continue.
        /// </summary>
        [Tooltip("Bet phase 突入時に draw anim (= DrawDiscardBegin → DrawReplaceEnd) が完了するまで wait する safety timeout。通常 ~2-3s で完了するが、cards 4 枚交換 + 各 stagger で 3s 超えるケースあり (実測 3.21s)。★ 2026-05-24 v7: 5s → 10s に延長。slow exchange + 演出遅延で 5s 超える case を Draw phase 内で完走させ、PokerTurnActionBadge の phase guard が legitimate な late event を drop する確率を下げるため。network 遅延等で End が来ない異常系でも bet 演出が必ず走るよう保証。")]
        [SerializeField] private float drawAnimEndWaitTimeoutSec = 10f;
        [Tooltip("TurnEndDisplayBegin → TurnEndDisplayEnd を待つ safety timeout。通常 turnEndDisplaySec (~1s) + framing で完結するが、Time.timeScale=0 等の異常系で End が来ない場合の保険。")]
        [SerializeField] private float turnEndDisplayWaitTimeoutSec = 4f;
        [Tooltip("TurnEndDisplayEnd 後、Bet 演出開始 (BetTimeIntroBegin) までの余韻秒数。\naction badge (STAY/EXCHANGE) が表示されてから sweep されるまで player に視認時間を与えるため。\n0 にすると即 BetTimeIntroBegin → action badge が一瞬で sweep されて見えない (推奨 ≥ 0.2s、2026-05-26 0.8 → 0.25 に短縮)。")]
        [SerializeField] private float turnEndPostActionBadgeGraceSec = 0.25f;
        [Tooltip("Bet action badge (Bet/Raise/Check/Fold/AllIn) の End 観測待ち safety timeout。通常 betActionBadgeDisplaySec (~1.5s) + 余裕で完結。異常系 (sweep 漏れ等) で End が来ない場合の保険。")]
        [SerializeField] private float betActionBadgeWaitTimeoutSec = 4f;
        [Tooltip("ChipPlaceAnimEnd の観測待ち safety timeout。\n通常 chip drop は ~0.6-1.0s で完結。timeout は network 遅延 / DOTween hang を救済する保険。")]
        [SerializeField] private float chipPlaceAnimWaitTimeoutSec = 3f;

        /// <summary>
        /// Set together by Bind and cleared together by UnsubscribeAll; every publish goes through
        /// ?. so a null bus simply drops the event.
        /// </summary>
        private PokerEventBus bus;
        private IGameSession session;
        private PokerPresentationFsm fsm;

        /// <summary>
        /// Every handle returned by bus.Subscribe in SubscribeAll; UnsubscribeAll disposes and
        /// clears them.
        /// </summary>
        private readonly List<IDisposable> subs = new List<IDisposable>(8);
        /// <summary>
        /// Seat indices whose animation has begun but not yet ended: a Begin adds the seat, an End
        /// removes it, and the matching wait blocks while the set is non-empty. Because these are
        /// sets, a repeated Begin for a seat counts once, and an End for a seat that is absent does
        /// nothing.
        /// </summary>
        private readonly HashSet<int> pendingDrawAnimSeats = new HashSet<int>();
        private readonly HashSet<int> pendingTurnEndDisplaySeats = new HashSet<int>();
        private readonly HashSet<int> pendingBetActionBadgeSeats = new HashSet<int>();
        private readonly HashSet<int> pendingChipPlaceAnimSeats = new HashSet<int>();

        /// <summary>
        /// Handles to the running chains. Each chain nulls its own handle when it completes, and
        /// every start first stops the previous instance, so at most one of each kind runs.
        /// </summary>
        private Coroutine roundStartCoroutine;
        private Coroutine drawIntroCoroutine;
        private Coroutine betIntroCoroutine;
        private Coroutine duelCoroutine;
        private Coroutine showdownTailCoroutine;

        /// <summary>
        /// Makes MatchingDisplayBegin and MatchingDisplayEnd publish only on an actual open/close
        /// change.
        /// </summary>
        private bool matchingDisplayOpen;
        private RoundPhase lastObservedPhase;
        /// <summary>
        /// Set by the first DealEnd of a round and cleared on PhaseEnter(Dealing); later DealEnd
        /// events in the same round are ignored.
        /// </summary>
        private bool dealEndObservedThisRound;
        /// <summary>
        /// Reveal gate: the expected count comes from ShowdownBegin, the count rises once per
        /// RevealEnd, and the all-observed flag is set once the tail has been kicked.
        /// </summary>
        private bool revealEndAllObservedThisRound;
        private int revealEndCountThisRound;
        private int revealEndExpectedThisRound;
        private bool winLoseRevealEndObservedThisRound;
        /// <summary>
        /// Badge End flags. Subscriptions set them to true, and each chain sets its flag to false
        /// just before publishing the Begin, so an End left over from an earlier round cannot end
        /// the new wait.
        /// </summary>
        private bool startIntroEndObserved;
        private bool cardSelectIntroEndObserved;
        private bool betTimeIntroEndObserved;
        private bool duelBadgeEndObserved;
        private bool handRankRevealEndObserved;

        // -------- binding --------

        public void Bind(PokerEventBus eventBus, IGameSession sess, PokerPresentationFsm fsmRef)
        {
            // A null bus is ignored. Rebinding the same three references returns early, so
            // repeated calls do not subscribe twice. Otherwise the old subscriptions and all
            // running chains are dropped before the new references are stored and subscribed. The
            // Waiting check below then opens the matching display for a session that is already in
            // Waiting when bound.
            if (eventBus == null) return;
            if (bus == eventBus && session == sess && fsm == fsmRef) return;
            UnsubscribeAll();
            bus = eventBus;
            session = sess;
            fsm = fsmRef;
            SubscribeAll();
            // 既に Waiting 中に bind された場合はマッチング表示をその場で開く
            if (session != null && session.CurrentPhase == RoundPhase.Waiting && !matchingDisplayOpen)
                OpenMatchingDisplay();
        }

        // -------- chain coroutines --------

        private IEnumerator RunRoundStartChain()
        {
            // Runs on PhaseEnter(Dealing): close the matching display, wait out the post-matching
            // delay, show the start intro until its End or startIntroSec, then the pre-deal delay.
            // With the defaults this takes at most 1 + 2 + 1 = 4 s.
            CloseMatchingDisplay();
            yield return PublishDelay(
                new PostMatchingDelayBegin(postMatchingDelaySec),
                new PostMatchingDelayEnd(),
                postMatchingDelaySec);
            // EVENT-DRIVEN 化: 標準 DurationSec 固定待ち廃止、prefab の
            // BadgePrefabEndEmitter (endType=StartIntro) が StartIntroEnd を publish したら shorten
            // fallback: prefab 未設定なら StartIntroSec 後に publish
            // (ユーザー要望「可能な限り event driven で実現したい」)
            startIntroEndObserved = false;
            // The flag is cleared just above, before this Begin, so only an End that arrives after
            // the reset can shorten this wait.
            bus?.Publish(new StartIntroBegin(startIntroSec));
            yield return WaitForBadgeEndOrTimeout(
                "StartIntro",
                () => startIntroEndObserved,
                startIntroSec,
                () => bus?.Publish(new StartIntroEnd()));
            yield return PublishDelay(
                new PreDealDelayBegin(preDealDelaySec),
                new PreDealDelayEnd(),
                preDealDelaySec);
            // Only normal completion reaches here; the stop paths null the handle themselves.
            roundStartCoroutine = null;
        }

        private IEnumerator RunDrawIntroChain()
        {
            // Runs on the first DealEnd of a round: post-deal delay, card-select intro (End event
            // or timeout), then a fixed draw-button reveal. With the defaults that is at most 1 +
            // 2 + 1 = 4 s.
            yield return PublishDelay(
                new PostDealDelayBegin(postDealDelaySec),
                new PostDealDelayEnd(),
                postDealDelaySec);
            // EVENT-DRIVEN 化: prefab の CardSelectIntro Emitter (endType=
            // CardSelectIntro) が CardSelectIntroEnd を publish したら shorten。未配線時は
            // cardSelectIntroSec 経過で publish。その後 DrawButtonReveal を開始する。
            cardSelectIntroEndObserved = false;
            bus?.Publish(new CardSelectIntroBegin(cardSelectIntroSec));
            yield return WaitForBadgeEndOrTimeout(
                "CardSelectIntro",
                () => cardSelectIntroEndObserved,
                cardSelectIntroSec,
                () => bus?.Publish(new CardSelectIntroEnd()));
            // DrawButtonReveal waits on no view event; its End always follows after
            // drawButtonRevealDelaySec.
            bus?.Publish(new DrawButtonRevealBegin(drawButtonRevealDelaySec));
            yield return new WaitForSeconds(drawButtonRevealDelaySec);
            bus?.Publish(new DrawButtonRevealEnd());
            drawIntroCoroutine = null;
        }

        // Bet phase 突入時に draw anim が走っているなら Begin/End を待ってから
        // BetTimeIntro を Publish する。pendingDrawAnimSeats set で判定。timeout 上限で deadlock を防ぐ。
        private IEnumerator RunBetIntroChain()
        {
            // event-driven — draw exchange animation の DrawDiscardBegin /
            // DrawReplaceEnd pair が揃うまで待つ。
            yield return WaitForDrawAnimEndsOrTimeout(drawAnimEndWaitTimeoutSec);
            // event-driven — 各 seat の TurnEndDisplayBegin/End pair が揃うまで待つ。
            yield return WaitForAllTurnEndDisplaysOrTimeout(turnEndDisplayWaitTimeoutSec);
            // The order matters. Draw animations are waited on first, then turn-end displays,
            // because DrawReplaceEnd and DrawDiscardEnd add their seat to the turn-end set. In the
            // worst case with the defaults, the bet intro starts after 10 + one frame + 4 + 0.25
            // s.
            if (turnEndPostActionBadgeGraceSec > 0.0f)
                yield return new WaitForSeconds(turnEndPostActionBadgeGraceSec);
            // EVENT-DRIVEN 化:
            //   BetTimeIntroBegin の表示時間を BetTimeIntroEnd event の受領で短縮。
            //   prefab の BadgePrefabEndEmitter (endType=BetTimeIntro) が EmitEnd を OnComplete から
            //   呼ぶと event が publish される → while loop 抜け。Fallback で Publish は残置。
            betTimeIntroEndObserved = false;
            // The bet-time badge follows the same pattern as the other intros: Begin, wait for End
            // or betTimeIntroSec, and a fallback End if needed.
            bus?.Publish(new BetTimeIntroBegin(betTimeIntroSec));
            yield return WaitForBadgeEndOrTimeout(
                "BetTimeIntro",
                () => betTimeIntroEndObserved,
                betTimeIntroSec,
                () => bus?.Publish(new BetTimeIntroEnd()));
            // The bet-button reveal is a fixed wait with no event shortening, like the draw-button
            // reveal.
            bus?.Publish(new BetButtonRevealBegin(betButtonRevealDelaySec));
            yield return new WaitForSeconds(betButtonRevealDelaySec);
            bus?.Publish(new BetButtonRevealEnd());
            betIntroCoroutine = null;
        }

        /// <summary>
        /// Runs on ShowdownBegin. It waits until chip placements and bet action badges have
        /// cleared, shows the duel badge, then gives the reveal gate up to revealFallbackTimeoutSec
        /// before kicking the tail itself.
        /// </summary>
        private IEnumerator RunDuelBadgeChain()
        {
            // 「chip を置いてる間は bet 演出を出さない」要件対応。
            // chip 配置 Begin/End observer + bet action badge Begin/End observer の両方が
            // 揃うまで待ってから DuelBadge を Publish。
            yield return WaitForAllChipPlaceAnimEndsOrTimeout(chipPlaceAnimWaitTimeoutSec);
            // The chip wait runs before the bet badge wait, so the worst case before the duel
            // badge with the defaults is 3 s + one frame + 4 s.
            yield return WaitForAllBetActionBadgeEndsOrTimeout(betActionBadgeWaitTimeoutSec);
            // EVENT-DRIVEN 化: prefab の DuelBadge Emitter (endType=DuelBadge) が
            // DuelBadgeEnd を publish したら shorten。未配線時は duelBadgeSec 経過で publish。
            duelBadgeEndObserved = false;
            bus?.Publish(new DuelBadgeBegin(duelBadgeSec));
            yield return WaitForBadgeEndOrTimeout(
                "DuelBadge",
                () => duelBadgeEndObserved,
                duelBadgeSec,
                () => bus?.Publish(new DuelBadgeEnd()));
            duelCoroutine = null;
            // 全 RevealEnd を待ってから (timeout あり) tail chain を kick する。
            // OnRevealEnd 経由で既に kick 済みなら EnsureShowdownTailKicked は何もしない。
            yield return WaitForAllRevealsOrTimeout(revealFallbackTimeoutSec);
            // Kicks the tail when RevealEnd counting did not; if the wait ended because the gate
            // had already opened, this call returns at once.
            EnsureShowdownTailKicked();
        }

        /// <summary>
        /// Hand rank, then win/lose, then the chip move padding, then NotifyPotChainStart. Before
        /// the win/lose Begin, every step checks that the session is still in Showdown or
        /// Intermission; if not, it clears the handle and stops without publishing the pending End.
        /// </summary>
        private IEnumerator RunShowdownTailChain()
        {
            // WinLoseReveal Begin は preWinLose 経過後に publish されるため、勝者シートは tail 冒頭で確保する。
            int[] winnersSnapshot = ResolveWinnerSeats();

            // PublishDelayGuarded returns without its End when the phase changes, so the check on
            // the next line is what actually abandons the tail.
            yield return PublishDelayGuarded(
                new PreHandRankDelayBegin(preHandRankDelaySec),
                new PreHandRankDelayEnd(),
                preHandRankDelaySec);
            if (!IsStillInIntermissionOrShowdown()) { showdownTailCoroutine = null; yield break; }
            // HandRankReveal Begin を確実に publish してから WinLoseReveal を開始することで handRank の表示を保証する。
            handRankRevealEndObserved = false;
            bus?.Publish(new HandRankRevealBegin(handRankRevealSec));
            // EVENT-DRIVEN 化: Rank Badge prefab の OnComplete で
            // HandRankRevealEnd が publish されたら shorten、
            // 観測できない場合は固定 handRankRevealSec で fallback。
            float elapsed = 0f;
            // Polls once per frame and adds scaled deltaTime. The loop exits on the End flag, on
            // timeout, or through the phase check inside it; at 60 fps the 1.0 s default is about
            // 60 frames.
            while (!handRankRevealEndObserved && elapsed < handRankRevealSec)
            {
                if (!IsStillInIntermissionOrShowdown()) { showdownTailCoroutine = null; yield break; }
                elapsed += Time.deltaTime;
                yield return null;
            }
            // If the End never came, the sequencer publishes it so that views listening for
            // HandRankRevealEnd still see a closing event.
            if (!handRankRevealEndObserved)
            {
                Debug.Log(
                    $"[Sequencer] HandRankRevealEnd not observed within {handRankRevealSec}s (fixed duration) — fallback publish " +
                    $"(prefab に BadgePrefabEndEmitter (endType=HandRankReveal) を attach + MMF OnComplete に EmitEnd を wire すると event-driven 化)");
                bus?.Publish(new HandRankRevealEnd());
            }
            else
            {
                Debug.Log($"[Sequencer] HandRankRevealEnd observed in {elapsed:F2}s (event-driven from prefab)");
            }

            // The phase is checked again here because the hand-rank wait may have ended on the
            // same frame that the phase changed.
            if (!IsStillInIntermissionOrShowdown()) { showdownTailCoroutine = null; yield break; }
            yield return PublishDelayGuarded(
                new PreWinLoseDelayBegin(preWinLoseDelaySec),
                new PreWinLoseDelayEnd(),
                preWinLoseDelaySec);
            if (!IsStillInIntermissionOrShowdown()) { showdownTailCoroutine = null; yield break; }
            // From this reset on, no step checks the phase, so once WinLoseRevealBegin is
            // published the chain always runs through to NotifyPotChainStart.
            winLoseRevealEndObservedThisRound = false;
            bus?.Publish(new WinLoseRevealBegin(winnersSnapshot));
            // With the defaults, the whole tail takes at most 0.5 + 1.0 + 0.5 + 5 + 0 + 0 = 7 s.
            yield return WaitForWinLoseRevealEndOrTimeout(winLoseRevealSafetyTimeoutSec);
            if (postWinLoseGraceSec > 0f)
                yield return new WaitForSeconds(postWinLoseGraceSec);

            // WinLose 表示終了 → チップ移動までの padding。0 でも Publish を無条件で発火させ、
            // PreChipMove Begin/End は同フレーム pair で publish して consumer に handle しやすくする。
            bus?.Publish(new PreChipMoveDelayBegin(preChipMoveDelaySec));
            if (preChipMoveDelaySec > 0f)
                yield return new WaitForSeconds(preChipMoveDelaySec);
            bus?.Publish(new PreChipMoveDelayEnd());
            // Hands the pot chip animation over to the FSM; this is the last step of the tail and
            // happens once per kick.
            fsm?.NotifyPotChainStart();

            showdownTailCoroutine = null;
        }

        // -------- event handlers --------

        private void OnPhaseEnter(PhaseEnter ev)
        {
            lastObservedPhase = ev.Phase;

            // Only Waiting, Dealing and Bet start work here. Draw, Showdown and Intermission are
            // driven by other events, and any other phase value stops every chain.
            switch (ev.Phase)
            {
                case RoundPhase.Waiting:
                    // 新ラウンド開始 → マッチング表示を開く (idempotent)
                    OpenMatchingDisplay();
                    break;
                case RoundPhase.Dealing:
                    // 前ラウンドの Duel / ShowdownTail を止めてから、
                    // StartIntro を先に発火し、その後 PreDealDelayBegin → Deal Begin
                    dealEndObservedThisRound = false;
                    StopIntermissionTailCoroutines();
                    // Entering Dealing again restarts the round start chain from the beginning; if
                    // the matching display is already closed, CloseMatchingDisplay does nothing.
                    if (roundStartCoroutine != null) StopCoroutine(roundStartCoroutine);
                    roundStartCoroutine = StartCoroutine(RunRoundStartChain());
                    break;
                case RoundPhase.Bet:
                    // RunBetIntroChain が内部で draw anim 終了まで wait する。
                    if (betIntroCoroutine != null) StopCoroutine(betIntroCoroutine);
                    // Entering Bet again restarts the bet intro, and its waits begin from the
                    // current contents of the pending sets.
                    betIntroCoroutine = StartCoroutine(RunBetIntroChain());
                    break;
                case RoundPhase.Draw:
                case RoundPhase.Showdown:
                case RoundPhase.Intermission:
                    break;
                default:
                    // Covers phases with no presentation of their own: every chain is stopped and
                    // its handle cleared.
                    StopAllSequenceCoroutines();
                    break;
            }
        }

        private void OnDealEnd(DealEnd a)
        {
            // 配り終わり → 遅延後に CardSelectIntro を演出
            // + 合図同期で DrawButtonReveal を演出
            // 二重発火防止
            if (dealEndObservedThisRound) return;
            // The flag is reset only on PhaseEnter(Dealing), so one DealEnd per round starts the
            // draw intro.
            dealEndObservedThisRound = true;
            if (drawIntroCoroutine != null) StopCoroutine(drawIntroCoroutine);
            drawIntroCoroutine = StartCoroutine(RunDrawIntroChain());
        }

        private void OnShowdownBeginObserved(ShowdownBegin ev)
        {
            // ラウンドごとにリセット — 後続の RevealEnd が seat 集合サイズに基づいて tail chain 起動をゲートできるように
            revealEndExpectedThisRound = ev.ActiveSeats != null ? ev.ActiveSeats.Length : 0;
            // A null ActiveSeats gives an expected count of 0, which OnRevealEnd treats as a
            // threshold of 1. Clearing the all-observed flag re-arms EnsureShowdownTailKicked for
            // this showdown.
            revealEndCountThisRound    = 0;
            revealEndAllObservedThisRound = false;
            // Duel 演出を起動する。役判定 / 勝敗 / チップ移動 は tail chain で行う
            if (duelCoroutine != null) StopCoroutine(duelCoroutine);
            // A second ShowdownBegin restarts the duel chain. It does not stop a tail that has
            // already been kicked, but the reset above lets the tail be kicked again.
            duelCoroutine = StartCoroutine(RunDuelBadgeChain());
        }

        private void OnRevealEnd(RevealEnd a)
        {
            // 全 seat の RevealEnd が揃ってから tail chain を kick する。
            if (revealEndAllObservedThisRound) return;
            // Example: with 3 active seats, the first two calls return at the threshold check and
            // the third kicks the tail. After that, later RevealEnds return at the first check and
            // are not counted.
            revealEndCountThisRound++;
            var gateThreshold = revealEndExpectedThisRound == 0
                ? 1                                       // fallback (旧 fixture): 1 call で従来どおり開く
                : revealEndExpectedThisRound;
            if (revealEndCountThisRound < gateThreshold) return;
            EnsureShowdownTailKicked();
        }

        // 最初の呼出で tail chain を起動し、以降の呼出は無害。
        private void EnsureShowdownTailKicked()
        {
            // This flag is shared with OnRevealEnd and WaitForAllRevealsOrTimeout. Whichever path
            // calls first starts the tail, and setting the flag also ends the reveal wait in
            // RunDuelBadgeChain on its next frame.
            if (revealEndAllObservedThisRound) return;
            revealEndAllObservedThisRound = true;
            // A running tail is stopped before a new one starts, so two tails never publish at the
            // same time.
            if (showdownTailCoroutine != null) StopCoroutine(showdownTailCoroutine);
            showdownTailCoroutine = StartCoroutine(RunShowdownTailChain());
        }

        private void OpenMatchingDisplay()
        {
            // idempotent — 既に open 済みなら Publish をスキップ
            if (matchingDisplayOpen) return;
            // The flag is set before publishing, so a Waiting phase entered again while the
            // display is open produces no second Begin.
            matchingDisplayOpen = true;
            bus?.Publish(new MatchingDisplayBegin());
        }

        private void CloseMatchingDisplay()
        {
            // Closing when already closed does nothing, which lets RunRoundStartChain call this at
            // every round start.
            if (!matchingDisplayOpen) return;
            matchingDisplayOpen = false;
            bus?.Publish(new MatchingDisplayEnd());
        }

        // -------- internal --------

        private void SubscribeAll()
        {
            // With no bus nothing is subscribed, and subs stays empty.
            if (bus == null) return;
            subs.Add(bus.Subscribe<PhaseEnter>(OnPhaseEnter));
            subs.Add(bus.Subscribe<DealEnd>(OnDealEnd));
            subs.Add(bus.Subscribe<RevealEnd>(OnRevealEnd));
            subs.Add(bus.Subscribe<ShowdownBegin>(OnShowdownBeginObserved));
            // bet phase 突入時に draw anim 終了を待つため、draw exchange Begin/End を observe して
            // pendingDrawAnimSeats に add/remove する
            subs.Add(bus.Subscribe<DrawDiscardBegin>(ev => pendingDrawAnimSeats.Add(ev.Seat)));
            // Either DrawReplaceEnd or DrawTurnEnd removes the seat, so whichever arrives first
            // releases that seat from the draw wait.
            subs.Add(bus.Subscribe<DrawReplaceEnd>(ev   => pendingDrawAnimSeats.Remove(ev.Seat)));
            subs.Add(bus.Subscribe<DrawTurnEnd>(ev      => pendingDrawAnimSeats.Remove(ev.Seat)));
            subs.Add(bus.Subscribe<TurnEndDisplayBegin>(ev => pendingTurnEndDisplaySeats.Add(ev.Seat)));
            subs.Add(bus.Subscribe<TurnEndDisplayEnd>(ev => pendingTurnEndDisplaySeats.Remove(ev.Seat)));
            // A seat that finishes replacing or discarding is added to the turn-end set, so the
            // bet intro also waits for that seat's TurnEndDisplayEnd. The End has to come after
            // this add; an earlier End leaves the seat pending until the timeout.
            subs.Add(bus.Subscribe<DrawReplaceEnd>(ev => pendingTurnEndDisplaySeats.Add(ev.Seat)));
            subs.Add(bus.Subscribe<DrawDiscardEnd>(ev => pendingTurnEndDisplaySeats.Add(ev.Seat)));
            subs.Add(bus.Subscribe<BetActionBadgeBegin>(ev => pendingBetActionBadgeSeats.Add(ev.Seat)));
            subs.Add(bus.Subscribe<BetActionBadgeEnd>(ev   => pendingBetActionBadgeSeats.Remove(ev.Seat)));
            // ChipPlaceAnimBegin/End を pendingChipPlaceAnimSeats に add/remove。RunDuelBadgeChain は
            // set 空まで DuelBadge Publish を抑止する。
            subs.Add(bus.Subscribe<ChipPlaceAnimBegin>(ev => pendingChipPlaceAnimSeats.Add(ev.Seat)));
            // RunDuelBadgeChain reads this set when it starts. A ChipPlaceAnimBegin that has not
            // arrived by then is not waited for.
            subs.Add(bus.Subscribe<ChipPlaceAnimEnd>(ev   => pendingChipPlaceAnimSeats.Remove(ev.Seat)));
            subs.Add(bus.Subscribe<WinLoseRevealEnd>(_ => winLoseRevealEndObservedThisRound = true));
            // EVENT-DRIVEN 化: Intro / Badge prefab の End event observer register
            // (prefab の BadgePrefabEndEmitter + MMF OnComplete から publish される)
            subs.Add(bus.Subscribe<StartIntroEnd>(_ => startIntroEndObserved = true));
            subs.Add(bus.Subscribe<CardSelectIntroEnd>(_ => cardSelectIntroEndObserved = true));
            subs.Add(bus.Subscribe<BetTimeIntroEnd>(_ => betTimeIntroEndObserved = true));
            subs.Add(bus.Subscribe<DuelBadgeEnd>(_ => duelBadgeEndObserved = true));
            // Each badge flag is set only here. The chains read the flags through closures in
            // WaitForBadgeEndOrTimeout, so a set made between frames ends the wait on the next
            // poll.
            subs.Add(bus.Subscribe<HandRankRevealEnd>(_ => handRankRevealEndObserved = true));
            // 自席が交換カードを選んで DrawSelect を終えた時点で、draw anim 待ち対象に先行追加する
            subs.Add(bus.Subscribe<DrawSelectEnd>(ev =>
            {
                // Only the local seat with a non-zero FinalMask is added early; with a zero mask
                // the seat is not added and does not hold up the bet intro.
                if (session != null && ev.Seat == session.MySeatIndex && ev.FinalMask != 0)
                {
                    pendingDrawAnimSeats.Add(ev.Seat);
                    Debug.Log($"[Sequencer] pendingDrawAnimSeats preemptive add s{ev.Seat} (DrawSelectEnd mask=0x{ev.FinalMask:X2})");
                }
            }));
        }

        private IEnumerator WaitForAllTurnEndDisplaysOrTimeout(float timeoutSec)
        {
            // Waits one frame before the first check, so a seat added after the chain reaches this
            // point in the same frame is still waited on.
            yield return null;
            float elapsed = 0f;
            while (pendingTurnEndDisplaySeats.Count > 0 && elapsed < timeoutSec)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (pendingTurnEndDisplaySeats.Count > 0)
            {
                Debug.LogWarning(
                    $"[Sequencer] WaitForAllTurnEndDisplays timeout {timeoutSec}s — proceeding with {pendingTurnEndDisplaySeats.Count} seats still pending: [{string.Join(",", pendingTurnEndDisplaySeats)}]");
            }
            // The set is cleared whether the wait finished or timed out, so a seat stuck past the
            // timeout does not hold up the next round's wait.
            pendingTurnEndDisplaySeats.Clear();
        }

        private IEnumerator WaitForDrawAnimEndsOrTimeout(float timeoutSec)
        {
            float elapsed = 0f;
            // Unlike the turn-end wait, this loop checks at once, so an empty set lets the bet
            // intro move on in the same frame.
            while (pendingDrawAnimSeats.Count > 0 && elapsed < timeoutSec)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (pendingDrawAnimSeats.Count > 0)
            {
                Debug.LogWarning(
                    $"[Sequencer] WaitForDrawAnimEnds timeout {timeoutSec}s — proceeding with {pendingDrawAnimSeats.Count} seats still pending: [{string.Join(",", pendingDrawAnimSeats)}]");
            }
            // Cleared after both outcomes for the same reason as the turn-end set, including any
            // early add from DrawSelectEnd that never got its End.
            pendingDrawAnimSeats.Clear();
        }

        private IEnumerator WaitForAllRevealsOrTimeout(float timeoutSec)
        {
            float elapsed = 0f;
            // Only polls the gate flag and publishes nothing itself; after a timeout the caller
            // kicks the tail directly.
            while (!revealEndAllObservedThisRound && elapsed < timeoutSec)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
        }

        private IEnumerator WaitForAllBetActionBadgeEndsOrTimeout(float timeoutSec)
        {
            // 1 frame 待って同フレームに publish される Begin を取りこぼさないようにする
            yield return null;
            // Counted after the probe frame. An empty set means no badge is showing, and the duel
            // badge goes ahead without any timeout wait.
            int initialCount = pendingBetActionBadgeSeats.Count;
            if (initialCount == 0)
            {
                Debug.Log("[Sequencer] WaitForAllBetActionBadgeEnds: no pending after 1f probe — skip (CHECK/FOLD only or sweeped)");
                yield break;
            }
            Debug.Log(
                $"[Sequencer] WaitForAllBetActionBadgeEnds start: pending {initialCount} seat(s) [{string.Join(",", pendingBetActionBadgeSeats)}] timeout {timeoutSec}s");
            float elapsed = 0f;
            while (pendingBetActionBadgeSeats.Count > 0 && elapsed < timeoutSec)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (pendingBetActionBadgeSeats.Count > 0)
            {
                Debug.LogWarning(
                    $"[Sequencer] WaitForAllBetActionBadgeEnds timeout {timeoutSec}s — proceeding with {pendingBetActionBadgeSeats.Count} seat(s) still pending: [{string.Join(",", pendingBetActionBadgeSeats)}]");
                // Clearing is needed only on timeout; on success the set is already empty.
                pendingBetActionBadgeSeats.Clear();
            }
            else
            {
                Debug.Log($"[Sequencer] WaitForAllBetActionBadgeEnds complete in {elapsed:F2}s (all {initialCount} seat(s) ended)");
            }
        }

        private IEnumerator WaitForAllChipPlaceAnimEndsOrTimeout(float timeoutSec)
        {
            // Checked with no probe frame, so only chip placements that began before the duel
            // chain started are waited on.
            int initialCount = pendingChipPlaceAnimSeats.Count;
            if (initialCount == 0) yield break;
            Debug.Log(
                $"[Sequencer] WaitForAllChipPlaceAnimEnds start: pending {initialCount} seat(s) [{string.Join(",", pendingChipPlaceAnimSeats)}] timeout {timeoutSec}s");
            float elapsed = 0f;
            while (pendingChipPlaceAnimSeats.Count > 0 && elapsed < timeoutSec)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (pendingChipPlaceAnimSeats.Count > 0)
            {
                Debug.LogWarning(
                    $"[Sequencer] WaitForAllChipPlaceAnimEnds timeout {timeoutSec}s — proceeding with {pendingChipPlaceAnimSeats.Count} seat(s) still pending: [{string.Join(",", pendingChipPlaceAnimSeats)}]");
                // Leftover seats are dropped so the next showdown does not start with stale
                // entries.
                pendingChipPlaceAnimSeats.Clear();
            }
            else
            {
                Debug.Log($"[Sequencer] WaitForAllChipPlaceAnimEnds complete in {elapsed:F2}s (all {initialCount} seat(s) ended)");
            }
        }

        private IEnumerator WaitForWinLoseRevealEndOrTimeout(float timeoutSec)
        {
            float elapsed = 0f;
            // This wait is not phase-guarded: it runs until the End arrives or timeoutSec passes,
            // even if the phase changes meanwhile.
            while (!winLoseRevealEndObservedThisRound && elapsed < timeoutSec)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (!winLoseRevealEndObservedThisRound)
            {
                Debug.LogWarning(
                    $"[Sequencer] WinLoseRevealEnd not observed within {timeoutSec}s — fallback publish " +
                    "(prefab に BadgePrefabEndEmitter が wire されていない可能性。endType=WinLoseReveal を attach + MMF_Player.OnComplete に EmitEnd を wire してください)");
                // The fallback End gives views the same closing event they would get from the
                // badge prefab.
                bus?.Publish(new WinLoseRevealEnd());
            }
            else
            {
                Debug.Log($"[Sequencer] WinLoseRevealEnd observed in {elapsed:F2}s (event-driven from prefab)");
            }
        }

        private IEnumerator WaitForBadgeEndOrTimeout(string badgeName, Func<bool> getObserved, float timeoutSec, Action fallbackPublish)
        {
            float elapsed = 0f;
            // Elapsed time is scaled deltaTime, so with Time.timeScale at 0 the timeout never
            // advances and only the End event can end the wait.
            while (!getObserved() && elapsed < timeoutSec)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (!getObserved())
            {
                Debug.Log(
                    $"[Sequencer] {badgeName}End fallback publish at duration timeout ({timeoutSec}s). " +
                    "Wire BadgePrefabEndEmitter (endType=" + badgeName + ") on prefab + MMF OnComplete → EmitEnd for event-driven shortening.");
                // The fallback is called only when the End was not seen, and a null callback
                // simply skips it.
                fallbackPublish?.Invoke();
            }
            else
            {
                Debug.Log($"[Sequencer] {badgeName}End observed in {elapsed:F2}s (event-driven from prefab, before {timeoutSec}s fallback)");
            }
        }

        private bool IsStillInIntermissionOrShowdown()
        {
            // Without a session every guarded tail step stops at once.
            if (session == null) return false;
            RoundPhase phase = session.CurrentPhase;
            return phase == RoundPhase.Showdown || phase == RoundPhase.Intermission;
        }

        private void OnDestroy()
        {
            // Drops subscriptions and stops chains, so no handler or coroutine keeps running on a
            // destroyed component.
            UnsubscribeAll();
        }

        private void UnsubscribeAll()
        {
            // The subscriptions are disposed before the coroutines stop and the references are
            // nulled, so no handler can restart a chain during teardown.
            foreach (var s in subs) s?.Dispose();
            subs.Clear();
            StopAllSequenceCoroutines();
            bus = null;
            session = null;
            fsm = null;
        }

        private void StopAllSequenceCoroutines()
        {
            // Every chain is stopped and its handle nulled, so each can later start fresh through
            // its trigger event.
            if (roundStartCoroutine != null)    StopCoroutine(roundStartCoroutine);
            if (drawIntroCoroutine != null)     StopCoroutine(drawIntroCoroutine);
            if (betIntroCoroutine != null)      StopCoroutine(betIntroCoroutine);
            if (duelCoroutine != null)          StopCoroutine(duelCoroutine);
            if (showdownTailCoroutine != null)  StopCoroutine(showdownTailCoroutine);
            roundStartCoroutine   = null;
            drawIntroCoroutine    = null;
            betIntroCoroutine     = null;
            duelCoroutine         = null;
            showdownTailCoroutine = null;
        }

        // 新ラウンド開始時に前ラウンドの DuelBadge / ShowdownTail を止めて、
        // 遅延中の演出が新ラウンドの表示に被るのを防ぐ。
        private void StopIntermissionTailCoroutines()
        {
            // Only the duel and tail handles are touched, so a new round's start chain is not
            // stopped here.
            if (duelCoroutine != null)         StopCoroutine(duelCoroutine);
            if (showdownTailCoroutine != null) StopCoroutine(showdownTailCoroutine);
            duelCoroutine         = null;
            showdownTailCoroutine = null;
        }

        private int[] ResolveWinnerSeats()
        {
            // With no session or a null winner list the result is an empty array, so
            // WinLoseRevealBegin is still published, just with no winners.
            if (session == null) return Array.Empty<int>();
            IReadOnlyList<int> src = session.WinnerSeats;
            if (src == null) return Array.Empty<int>();
            // The copy keeps the winners fixed as they were at the start of the tail, even if
            // session.WinnerSeats changes during the delays before WinLoseRevealBegin.
            int[] copy = new int[src.Count];
            for (int i = 0; i < src.Count; i++) copy[i] = src[i];
            return copy;
        }

        private IEnumerator PublishDelayGuarded<TBegin, TEnd>(TBegin begin, TEnd end, float seconds)
            where TBegin : struct
            where TEnd : struct
        {
            bus?.Publish(begin);
            // Counts down by scaled deltaTime and checks the phase every frame. At 30 fps a 0.5 s
            // delay is about 15 frames. A phase change returns without the End, and seconds ≤ 0
            // publishes both in one frame without any phase check.
            for (float remain = seconds; remain > 0f; remain -= Time.deltaTime)
            {
                if (!IsStillInIntermissionOrShowdown()) yield break;
                yield return null;
            }
            bus?.Publish(end);
        }

        private IEnumerator PublishDelay<TBegin, TEnd>(TBegin begin, TEnd end, float seconds)
            where TBegin : struct
            where TEnd : struct
        {
            bus?.Publish(begin);
            // This delay is not phase-guarded. WaitForSeconds uses scaled time, and a non-positive
            // value publishes Begin and End in the same frame.
            if (seconds > 0f)
                yield return new WaitForSeconds(seconds);
            bus?.Publish(end);
        }
    }
}
