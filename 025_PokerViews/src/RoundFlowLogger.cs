/*
 * Logs the event stream of a poker round to the Unity console and checks each round phase against
 * a table of event names expected to fire in it. Bind takes a session and a presentation FSM and
 * subscribes to the session's event bus. Every handler records the event's name in a per-phase set
 * and, when logging is on, writes a formatted line tagged with frame number and round index. When
 * a PhaseEnter names a different phase than the last one, the collected set is checked against the
 * previous phase's expected list, and missing names are reported as a warning. Update separately
 * polls the FSM's outer and inner state names each frame and logs changes, and UnsubscribeAll
 * releases every subscription on rebind and on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Minigame.Shell.Fsm;
using Poker.Adapters;
using Poker.Adapters.Fsm;
using Poker.Logic;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// 1 round の EventBus 発行順を完全ログ出力する debug log module。
    /// 目的: 「演出の順序違い」を意図で見つけるための row data を取る。
    ///
    ///   - Inspector OFF/ON で切替
    ///   - Outer / Inner FSM 切替をログ
    ///   - フレーム番号付き、phase 切替時に期待 event 発火抜けを Warning
    /// </summary>
    public sealed class RoundFlowLogger : MonoBehaviour
    {
        /// <summary>
        /// Read on every event and inside the PhaseEnter/PhaseExit handlers, so toggling it at
        /// runtime takes effect at once. It gates only the per-event lines, not the validation
        /// success line, the bind line or the FSM transition lines from Update.
        /// </summary>
        [Header("Logging")]
        [Tooltip("全 event を逐次 Debug.Log 出力するか。false なら Outer/Inner 遷移のみ。\n★ 2026-05-24: ユーザー要望「全ステートと全イベント開始/終わり/発火のログを出す」対応で\n  default=true。本番ビルド時のみ Inspector で false に倒すこと。")]
        [SerializeField] private bool logEnabled = true;

        /// <summary>
        /// Read in ValidateExpectedEvents at each phase change; when false, event names are still
        /// collected but neither the success line nor the warning is written.
        /// </summary>
        [Tooltip("PhaseExit 時に期待 event の発火検証を行うか。未発火は Warning。")]
        [SerializeField] private bool checkExpectedEvents = true;

        /// <summary>
        /// Selects the prefix format in Log and LogTransition; when false, both drop the frame
        /// number, round index and elapsed seconds and print a bare "[Flow]" prefix.
        /// </summary>
        [Tooltip("Outer/Inner 遷移ログにフレーム番号 + 経過秒も付与するか。")]
        [SerializeField] private bool verboseTimestamps = true;

        /// <summary>
        /// The three flags below are read only in SubscribeAll, so changing them after Bind has no
        /// effect until Bind runs again with a different session or FSM, because rebinding the same
        /// pair returns early.
        /// </summary>
        [Header("Diagnostic Coverage (★ 2026-05-24 追加)")]
        [Tooltip("Reconnect 系 event (Begin/End/Succeeded/Failed) も log するか。")]
        [SerializeField] private bool logReconnectEvents = true;

        [Tooltip("Chip 単体 FSM (FadeIn/OnField/FadeOut の Begin/End 6 種) も log するか。\n" +
                 "1 chip = 1 spawn ぶん × 多数の chip でログ量が爆発するので、必要時のみ true。")]
        [SerializeField] private bool logChipLifecycleEvents = false;

        [Tooltip("BetSliderPreviewChanged (slider 移動ごとに発火) も log するか。\n" +
                 "Slider 操作中 frame ごとに発火するため verbose。Default false 推奨。")]
        [SerializeField] private bool logSliderPreview = false;

        /// <summary>
        /// Holds the disposables returned by bus.Subscribe for every handler, which UnsubscribeAll
        /// disposes and clears; 64 is only the initial capacity.
        /// </summary>
        private readonly List<IDisposable> subs = new List<IDisposable>(64);
        /// <summary>
        /// Taken from the bound session's EventBus; it is null until Bind succeeds, and
        /// SubscribeAll does nothing while it is null.
        /// </summary>
        private PokerEventBus bus;
        private IGameSession session;
        private PokerPresentationFsm fsm;
        /// <summary>
        /// Starts at -1 and is incremented by the RoundBegin handler, so the first round logs as r0
        /// and lines written before any RoundBegin show r-1.
        /// </summary>
        private int roundIndex = -1;
        private float roundStartTime;
        private string prevOuterName = "<none>";
        private string prevInnerName = "<none>";
        /// <summary>
        /// Reset on each PhaseEnter and on each outer FSM change; whichever happened last is the
        /// reference for the t+ seconds in PhaseExit and transition lines.
        /// </summary>
        private float phaseStartTime;

        // 現 Phase で観測した event 名を累積し、phase 切替時に期待リストと突合。
        private readonly HashSet<string> observedThisPhase = new HashSet<string>();
        /// <summary>
        /// Phase whose expected list the current set is checked against. It starts at the enum's
        /// default value, so the first PhaseEnter naming any other phase runs a check against that
        /// default phase's list, if it has one.
        /// </summary>
        private RoundPhase prevPhaseForExpected;

        // 各 phase の期待 event 名。FSM enter/exit で消化される順序はテーブル通りではないため
        // 「発火したかどうか」のみで検証する。
        private static readonly Dictionary<RoundPhase, string[]> ExpectedPerPhase = new Dictionary<RoundPhase, string[]>
        {
            [RoundPhase.Waiting] = new[]
            {
                "MatchingDisplayBegin"
            },
            [RoundPhase.Dealing] = new[]
            {
                "RoundBegin", "PostMatchingDelayBegin", "PostMatchingDelayEnd",
                "AnteCollectBegin", "AnteCollectEnd",
                "StartIntroBegin", "StartIntroEnd",
                "PreDealDelayBegin", "PreDealDelayEnd",
                "DealBegin", "DealCardBegin", "DealCardEnd", "DealEnd"
            },
            [RoundPhase.Draw] = new[]
            {
                "PostDealDelayBegin", "PostDealDelayEnd",
                "CardSelectIntroBegin", "CardSelectIntroEnd",
                "DrawButtonRevealBegin", "DrawButtonRevealEnd",
                "DrawSelectBegin", "DrawSelectEnd",
                "TurnEndDisplayBegin", "TurnEndDisplayEnd"
            },
            [RoundPhase.Bet] = new[]
            {
                "BetTimeIntroBegin", "BetTimeIntroEnd",
                "BetButtonRevealBegin", "BetButtonRevealEnd"
                // BetTurnBegin/End + ChipPlace は bot 速度依存のため strict 検証から除く
            },
            [RoundPhase.Showdown] = new[]
            {
                "ShowdownBegin", "DuelBadgeBegin", "DuelBadgeEnd",
                "RevealBegin", "RevealEnd", "ShowdownEnd"
            },
            [RoundPhase.Intermission] = new[]
            {
                "RoundEnd",
                "PreHandRankDelayBegin", "PreHandRankDelayEnd",
                "HandRankRevealBegin", "HandRankRevealEnd",
                "PreWinLoseDelayBegin", "PreWinLoseDelayEnd",
                "WinLoseRevealBegin", "WinLoseRevealEnd",
                "PreChipMoveDelayBegin", "PreChipMoveDelayEnd",
                "ChipsToWinnerBegin", "ChipsToWinnerEnd"
            }
        };

        /// <summary>
        /// Validation happens here on the next PhaseEnter with a new phase rather than in
        /// OnPhaseExit, so events fired between a PhaseExit and the following PhaseEnter still
        /// count toward the phase that just ended.
        /// </summary>
        private void OnPhaseEnter(PhaseEnter ev)
        {
            // A repeated PhaseEnter for the same phase keeps the collected set and only resets the
            // timer and logs.
            if (prevPhaseForExpected != ev.Phase)
            {
                // Must run before the set is cleared, since the check reads observedThisPhase as
                // collected for the outgoing phase.
                ValidateExpectedEvents(prevPhaseForExpected);
                // 新 phase の期待 event のうち既に観測済みのものは引き継いでから、それ以外をクリアする。
                var carry = new HashSet<string>();
                // Example: RoundBegin is in the Dealing list; if it fires before
                // PhaseEnter(Dealing) arrives, it sits in the old set, and copying it across here
                // keeps it from being reported missing for Dealing. Names not in the new phase's
                // list are dropped.
                if (ExpectedPerPhase.TryGetValue(ev.Phase, out var exp))
                {
                    foreach (var n in exp)
                    {
                        if (observedThisPhase.Contains(n)) carry.Add(n);
                    }
                }
                // Clear would otherwise discard the carried names, which is why they were copied
                // to a separate set first.
                observedThisPhase.Clear();
                foreach (var n in carry) observedThisPhase.Add(n);
                prevPhaseForExpected = ev.Phase;
            }
            phaseStartTime = Time.time;
            // PhaseEnter and PhaseExit are recorded by name too, although no expected list
            // includes them.
            observedThisPhase.Add(nameof(PhaseEnter));
            if (logEnabled) Log($"  [t+0.00] ╔═══ PhaseEnter({ev.Phase}) ═══╗");
        }

        /// <summary>
        /// Only records and logs; the elapsed time is measured from the latest PhaseEnter or outer
        /// FSM change, e.g. phaseStartTime 10.0 and Time.time 12.5 prints t+2.50.
        /// </summary>
        private void OnPhaseExit(PhaseExit ev)
        {
            observedThisPhase.Add(nameof(PhaseExit));
            if (logEnabled) Log($"  [t+{Time.time - phaseStartTime:F2}] ╚═══ PhaseExit({ev.Phase}) ═══╝");
        }

        /// <summary>
        /// Checks presence only: an expected name is a hit if it appears in the set at all,
        /// regardless of order or count, so DealCardBegin firing once per card still counts once.
        /// </summary>
        private void ValidateExpectedEvents(RoundPhase phase)
        {
            if (!checkExpectedEvents) return;
            // Phases without an entry in ExpectedPerPhase are skipped without any output.
            if (!ExpectedPerPhase.TryGetValue(phase, out var expected)) return;
            var missing = new List<string>();
            var hit = new List<string>();
            foreach (var name in expected)
            {
                if (observedThisPhase.Contains(name)) hit.Add(name);
                else missing.Add(name);
            }
            // The success line goes through Log, so it is printed even with logEnabled off.
            if (missing.Count == 0)
            {
                Log($"  ✓ Phase {phase}: all {expected.Length} expected events fired");
                return;
            }
            var sb = new StringBuilder();
            // Example: Showdown expects 6 names; if RevealEnd and ShowdownEnd never fired, the
            // warning reads "2/6 events MISSING", then lists the 4 observed and the 2 missing
            // names.
            sb.Append($"⚠ Phase {phase}: {missing.Count}/{expected.Length} events MISSING\n");
            sb.Append($"  observed ({hit.Count}): {string.Join(", ", hit)}\n");
            sb.Append($"  missing  ({missing.Count}): {string.Join(", ", missing)}");
            Debug.LogWarning(sb.ToString());
        }

        /// <summary>
        /// Called from Bind after bus is set. Each Sub call registers one handler that records the
        /// event name, and a null formatter makes the line show the bare name.
        /// </summary>
        private void SubscribeAll()
        {
            if (bus == null) return;

            // Round lifecycle
            Sub<RoundBegin>(nameof(RoundBegin), ev => $"RoundBegin(r={ev.RoundIndex})", isRoundBegin: true);
            Sub<RoundEnd>(nameof(RoundEnd), ev => $"RoundEnd(r={ev.RoundIndex})", isRoundEnd: true);

            // PhaseEnter / PhaseExit を専用ハンドラで捕まえ、phase 切替で expected 検証を撃つ。
            subs.Add(bus.Subscribe<PhaseEnter>(OnPhaseEnter));
            // PhaseEnter and PhaseExit use dedicated handlers instead of Sub because entering a
            // new phase must run the validation and carry step before its own name is recorded.
            subs.Add(bus.Subscribe<PhaseExit>(OnPhaseExit));

            //   低頻度 (Begin/End 1 回ずつ) は常時 log。
            //   高頻度 (per-chip / per-frame) は専用フラグでガード (logChipLifecycleEvents 等)。

            // Matching
            Sub<MatchingDisplayBegin>(nameof(MatchingDisplayBegin), null);
            Sub<MatchingDisplayEnd>(nameof(MatchingDisplayEnd), null);

            // Ante sub-FSM
            Sub<PostMatchingDelayBegin>(nameof(PostMatchingDelayBegin),
                ev => $"{nameof(PostMatchingDelayBegin)}({ev.Seconds}s)");
            Sub<PostMatchingDelayEnd>(nameof(PostMatchingDelayEnd), null);
            Sub<StartIntroBegin>(nameof(StartIntroBegin),
                ev => $"{nameof(StartIntroBegin)}({ev.DurationSec}s)");
            Sub<StartIntroEnd>(nameof(StartIntroEnd), null);
            Sub<PreDealDelayBegin>(nameof(PreDealDelayBegin),
                ev => $"{nameof(PreDealDelayBegin)}({ev.Seconds}s)");
            Sub<PreDealDelayEnd>(nameof(PreDealDelayEnd), null);

            // Ante pot transfer 開始/終了
            Sub<AnteCollectBegin>(nameof(AnteCollectBegin), null);
            // The $ before each brace is a literal dollar sign in the output, e.g.
            // "AntePlayerCharged(s2, $50, pot=…)".
            Sub<AntePlayerCharged>(nameof(AntePlayerCharged),
                ev => $"{nameof(AntePlayerCharged)}(s{ev.Seat}, ${ev.Amount}, pot={ev.PotAfter})");
            Sub<AnteCollectEnd>(nameof(AnteCollectEnd),
                ev => $"{nameof(AnteCollectEnd)}(pot={ev.PotAfter})");

            // Deal
            Sub<DealBegin>(nameof(DealBegin),
                ev => $"{nameof(DealBegin)}(seats=[{string.Join(",", ev.ActiveSeats ?? new int[0])}])");
            // DealCardBegin and DealCardEnd fire per card and each firing gets its own line; a
            // null ActiveSeats in DealBegin above prints as "seats=[]" instead of reaching
            // string.Join as null.
            Sub<DealCardBegin>(nameof(DealCardBegin),
                ev => $"{nameof(DealCardBegin)}(s{ev.Seat}, idx={ev.HandIdx})");
            Sub<DealCardEnd>(nameof(DealCardEnd),
                ev => $"{nameof(DealCardEnd)}(s{ev.Seat}, idx={ev.HandIdx})");
            Sub<DealEnd>(nameof(DealEnd), null);
            Sub<PostDealDelayBegin>(nameof(PostDealDelayBegin), ev => $"{nameof(PostDealDelayBegin)}({ev.Seconds}s)");
            Sub<PostDealDelayEnd>(nameof(PostDealDelayEnd), null);
            Sub<CardSelectIntroBegin>(nameof(CardSelectIntroBegin), ev => $"{nameof(CardSelectIntroBegin)}({ev.DurationSec}s)");
            Sub<CardSelectIntroEnd>(nameof(CardSelectIntroEnd), null);
            Sub<DrawButtonRevealBegin>(nameof(DrawButtonRevealBegin), ev => $"{nameof(DrawButtonRevealBegin)}({ev.DelaySeconds}s)");
            Sub<DrawButtonRevealEnd>(nameof(DrawButtonRevealEnd), null);

            // Draw per-seat
            Sub<DrawTurnBegin>(nameof(DrawTurnBegin),
                ev => $"{nameof(DrawTurnBegin)}(s{ev.Seat}, decId={ev.DecisionId})");
            Sub<DrawTurnEnd>(nameof(DrawTurnEnd),
                ev => $"{nameof(DrawTurnEnd)}(s{ev.Seat})");
            Sub<BetTurnBegin>(nameof(BetTurnBegin),
                ev => $"{nameof(BetTurnBegin)}(s{ev.Seat}, decId={ev.DecisionId})");
            Sub<BetTurnEnd>(nameof(BetTurnEnd),
                ev => $"{nameof(BetTurnEnd)}(s{ev.Seat})");

            Sub<DrawSelectBegin>(nameof(DrawSelectBegin), ev => $"{nameof(DrawSelectBegin)}(s{ev.Seat})");
            // The mask is printed in uppercase hex, e.g. a mask of 21 logs as "mask=0x15".
            Sub<DrawSelectionChanged>(nameof(DrawSelectionChanged),
                ev => $"{nameof(DrawSelectionChanged)}(s{ev.Seat}, mask=0x{ev.Mask:X})");
            Sub<DrawSelectEnd>(nameof(DrawSelectEnd),
                ev => $"{nameof(DrawSelectEnd)}(s{ev.Seat}, mask=0x{ev.FinalMask:X})");

            // A null Indices array logs n=0 instead of throwing inside the formatter.
            Sub<DrawDiscardBegin>(nameof(DrawDiscardBegin),
                ev => $"{nameof(DrawDiscardBegin)}(s{ev.Seat}, n={ev.Indices?.Length ?? 0})");
            Sub<DrawDiscardCard>(nameof(DrawDiscardCard),
                ev => $"{nameof(DrawDiscardCard)}(s{ev.Seat}, idx={ev.HandIdx})");
            Sub<DrawDiscardEnd>(nameof(DrawDiscardEnd), ev => $"{nameof(DrawDiscardEnd)}(s{ev.Seat})");

            Sub<DrawReplaceBegin>(nameof(DrawReplaceBegin),
                ev => $"{nameof(DrawReplaceBegin)}(s{ev.Seat}, n={ev.Indices?.Length ?? 0})");
            Sub<DrawReplaceCard>(nameof(DrawReplaceCard),
                ev => $"{nameof(DrawReplaceCard)}(s{ev.Seat}, idx={ev.HandIdx})");
            Sub<DrawReplaceEnd>(nameof(DrawReplaceEnd), ev => $"{nameof(DrawReplaceEnd)}(s{ev.Seat})");

            Sub<TurnEndDisplayBegin>(nameof(TurnEndDisplayBegin),
                ev => $"{nameof(TurnEndDisplayBegin)}(s{ev.Seat}, {ev.DurationSec:F2}s)");
            Sub<TurnEndDisplayEnd>(nameof(TurnEndDisplayEnd),
                ev => $"{nameof(TurnEndDisplayEnd)}(s{ev.Seat})");

            // Bet sub-FSM
            Sub<BetTimeIntroBegin>(nameof(BetTimeIntroBegin), ev => $"{nameof(BetTimeIntroBegin)}({ev.DurationSec}s)");
            Sub<BetTimeIntroEnd>(nameof(BetTimeIntroEnd), null);
            Sub<BetButtonRevealBegin>(nameof(BetButtonRevealBegin), ev => $"{nameof(BetButtonRevealBegin)}({ev.DelaySeconds}s)");
            Sub<BetButtonRevealEnd>(nameof(BetButtonRevealEnd), null);
            // ShortId cuts the decision id to at most eight characters to keep the line short.
            Sub<TurnBegin>(nameof(TurnBegin),
                ev => $"{nameof(TurnBegin)}(s{ev.Seat}, did={ShortId(ev.DecisionId)}, type={ev.DecisionType})");
            Sub<TurnEnd>(nameof(TurnEnd), ev => $"{nameof(TurnEnd)}(s{ev.Seat})");
            Sub<BetPlaceBegin>(nameof(BetPlaceBegin),
                ev => $"{nameof(BetPlaceBegin)}(s{ev.Seat}, ${ev.Amount})");
            Sub<BetPlaceEnd>(nameof(BetPlaceEnd),
                ev => $"{nameof(BetPlaceEnd)}(s{ev.Seat}, ${ev.Amount})");
            Sub<ChipPlaceAnimBegin>(nameof(ChipPlaceAnimBegin),
                ev => $"{nameof(ChipPlaceAnimBegin)}(s{ev.Seat}, ${ev.Amount})");
            Sub<ChipPlaceAnimEnd>(nameof(ChipPlaceAnimEnd),
                ev => $"{nameof(ChipPlaceAnimEnd)}(s{ev.Seat}, ${ev.Amount})");

            // Showdown
            Sub<DuelBadgeBegin>(nameof(DuelBadgeBegin),
                ev => $"{nameof(DuelBadgeBegin)}({ev.DurationSec}s)");
            Sub<DuelBadgeEnd>(nameof(DuelBadgeEnd), null);
            // A null ActiveSeats prints as "active=[]".
            Sub<ShowdownBegin>(nameof(ShowdownBegin),
                ev => $"{nameof(ShowdownBegin)}(active=[{string.Join(",", ev.ActiveSeats ?? new int[0])}])");
            Sub<RevealBegin>(nameof(RevealBegin), ev => $"{nameof(RevealBegin)}(s{ev.Seat})");
            Sub<RevealEnd>(nameof(RevealEnd),
                ev => $"{nameof(RevealEnd)}(s{ev.Seat}, {ev.HandRank} '{ev.HandDescription}')");
            Sub<ShowdownEnd>(nameof(ShowdownEnd), null);

            // Cleanup
            Sub<PreHandRankDelayBegin>(nameof(PreHandRankDelayBegin), ev => $"{nameof(PreHandRankDelayBegin)}({ev.Seconds}s)");
            Sub<PreHandRankDelayEnd>(nameof(PreHandRankDelayEnd), null);
            Sub<HandRankRevealBegin>(nameof(HandRankRevealBegin), ev => $"{nameof(HandRankRevealBegin)}({ev.DurationSec}s)");
            Sub<HandRankRevealEnd>(nameof(HandRankRevealEnd), null);
            Sub<PreWinLoseDelayBegin>(nameof(PreWinLoseDelayBegin), ev => $"{nameof(PreWinLoseDelayBegin)}({ev.Seconds}s)");
            Sub<PreWinLoseDelayEnd>(nameof(PreWinLoseDelayEnd), null);
            Sub<WinLoseRevealBegin>(nameof(WinLoseRevealBegin),
                ev => $"{nameof(WinLoseRevealBegin)}(winners=[{string.Join(",", ev.WinnerSeats ?? new int[0])}])");
            Sub<WinLoseRevealEnd>(nameof(WinLoseRevealEnd), null);
            Sub<PreChipMoveDelayBegin>(nameof(PreChipMoveDelayBegin), ev => $"{nameof(PreChipMoveDelayBegin)}({ev.Seconds}s)");
            Sub<PreChipMoveDelayEnd>(nameof(PreChipMoveDelayEnd), null);
            // PotDistributeBegin, PotAwarded and PotDistributeEnd are logged but are not part of
            // the Intermission list, so their absence raises no warning.
            Sub<PotDistributeBegin>(nameof(PotDistributeBegin),
                ev => $"{nameof(PotDistributeBegin)}(winners=[{string.Join(",", ev.Winners ?? new int[0])}], pot={ev.TotalPot})");
            Sub<PotAwarded>(nameof(PotAwarded),
                ev => $"{nameof(PotAwarded)}(s{ev.Seat}, +${ev.Amount}, chips={ev.ChipsAfter})");
            Sub<PotDistributeEnd>(nameof(PotDistributeEnd), null);
            Sub<ChipsToWinnerBegin>(nameof(ChipsToWinnerBegin),
                ev => $"{nameof(ChipsToWinnerBegin)}(winners=[{string.Join(",", ev.WinnerSeats ?? new int[0])}], pot={ev.TotalPot})");
            Sub<ChipsToWinnerEnd>(nameof(ChipsToWinnerEnd), null);

            // Bust-out
            Sub<BustOutBegin>(nameof(BustOutBegin), ev => $"{nameof(BustOutBegin)}(s{ev.Seat})");
            Sub<BustOutEnd>(nameof(BustOutEnd), ev => $"{nameof(BustOutEnd)}(s{ev.Seat})");

            // Slider preview (★ per-frame 発火なので default off、ユーザーが opt-in)
            if (logSliderPreview)
            {
                // Subscribed only if the flag was on when SubscribeAll ran.
                Sub<BetSliderPreviewChanged>(nameof(BetSliderPreviewChanged),
                    ev => $"{nameof(BetSliderPreviewChanged)}(s{ev.Seat}, ${ev.Amount})");
            }

            // Reconnect 系 (ネットワーク discon 時のみ発火)
            if (logReconnectEvents)
            {
                // A null Reason interpolates as an empty string, so it shows as '' rather than
                // failing.
                Sub<ReconnectBegin>(nameof(ReconnectBegin), ev => $"{nameof(ReconnectBegin)}(attempt={ev.Attempt})");
                Sub<ReconnectEnd>(nameof(ReconnectEnd), ev => $"{nameof(ReconnectEnd)}(success={ev.Success}, reason='{ev.Reason}')");
                Sub<ReconnectSucceeded>(nameof(ReconnectSucceeded), null);
                Sub<ReconnectFailed>(nameof(ReconnectFailed), ev => $"{nameof(ReconnectFailed)}(reason='{ev.Reason}')");
            }

            // Chip FSM 全般 (per-chip FadeIn / OnField / FadeOut × 6 event)
            if (logChipLifecycleEvents)
            {
                // The six chip handlers share one format, so each line shows seat, denomination
                // and the persistence flag.
                Sub<ChipFadeInBegin>(nameof(ChipFadeInBegin), ev => $"{nameof(ChipFadeInBegin)}(s{ev.Seat}, denom={ev.Denomination}, persist={ev.IsPersistent})");
                Sub<ChipFadeInEnd>(nameof(ChipFadeInEnd), ev => $"{nameof(ChipFadeInEnd)}(s{ev.Seat}, denom={ev.Denomination}, persist={ev.IsPersistent})");
                Sub<ChipOnFieldBegin>(nameof(ChipOnFieldBegin), ev => $"{nameof(ChipOnFieldBegin)}(s{ev.Seat}, denom={ev.Denomination}, persist={ev.IsPersistent})");
                Sub<ChipOnFieldEnd>(nameof(ChipOnFieldEnd), ev => $"{nameof(ChipOnFieldEnd)}(s{ev.Seat}, denom={ev.Denomination}, persist={ev.IsPersistent})");
                Sub<ChipFadeOutBegin>(nameof(ChipFadeOutBegin), ev => $"{nameof(ChipFadeOutBegin)}(s{ev.Seat}, denom={ev.Denomination}, persist={ev.IsPersistent})");
                Sub<ChipFadeOutEnd>(nameof(ChipFadeOutEnd), ev => $"{nameof(ChipFadeOutEnd)}(s{ev.Seat}, denom={ev.Denomination}, persist={ev.IsPersistent})");
            }
        }

        /// <summary>
        /// Each event's name is added to observedThisPhase, which the expected lists are checked
        /// against on the next phase change.
        /// </summary>
        private void Sub<T>(
            string evName,
            Func<T, string> formatter = null,
            bool isRoundBegin = false,
            bool isRoundEnd = false) where T : struct
        {
            // Each handler's disposable is stored in subs so UnsubscribeAll can remove it later.
            subs.Add(bus.Subscribe<T>(ev =>
            {
                // round lifecycle
                if (isRoundBegin) { roundIndex++; roundStartTime = Time.time; }
                // The name is recorded before the logEnabled check, so validation still works with
                // logging off; for RoundBegin the index was already incremented above, so its own
                // line shows the new round number.
                observedThisPhase.Add(evName);

                if (logEnabled)
                {
                    string body;
                    // If the formatter throws, the line shows the event name with the exception
                    // type name instead, and the exception does not leave the handler.
                    try
                    {
                        body = formatter != null ? formatter(ev) : evName;
                    }
                    catch (Exception e)
                    {
                        body = $"{evName}(<format error: {e.GetType().Name}>)";
                    }
                    Log("  " + body);
                }
            }));
        }

        /// <summary>
        /// Bind sub-slot raw session + fsm export. Idempotent.
        /// </summary>
        public void Bind(IGameSession sess, PokerPresentationFsm fsmRef)
        {
            // Null arguments leave the current binding untouched.
            if (sess == null || fsmRef == null) return;
            // Existing bind と同じ場合は重複 subscribe を防ぐため何もしない
            if (session == sess && fsm == fsmRef) return;

            // UnsubscribeAll nulls bus, session and fsm, so the new values must be assigned after
            // it, and bus must be set before SubscribeAll, which returns early on null.
            UnsubscribeAll();
            session = sess;
            fsm = fsmRef;
            bus = sess.EventBus;
            SubscribeAll();
            // Written through Log rather than under logEnabled, so it appears even when per-event
            // logging is off.
            Log("████ RoundFlowLogger bound (session OK, fsm OK) ████");
        }

        /// <summary>
        /// Disposes every subscription so the bus keeps no handlers of a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            UnsubscribeAll();
        }

        /// <summary>
        /// Does nothing until Bind has set fsm. Because names are compared once per frame, a state
        /// left and re-entered within a single frame produces no line.
        /// </summary>
        private void Update()
        {
            // poll outer/inner FSM transitions
            if (fsm == null) return;

            var outerName = fsm.CurrentOuterName;
            var innerName = fsm.CurrentInnerName;

            if (outerName != prevOuterName)
            {
                LogTransition($"━━━━━ Outer: {prevOuterName} → {outerName} ━━━━━");
                // The reset happens after LogTransition, so the transition line shows the time
                // spent since the previous reference point.
                phaseStartTime = Time.time;
                prevOuterName = outerName;
            }
            if (innerName != prevInnerName)
            {
                LogTransition($"      Inner: {prevInnerName} → {innerName}");
                prevInnerName = innerName;
            }
        }

        /// <summary>
        /// Null entries are skipped by the ?. call. Clearing the fields stops Update from polling
        /// and lets a later Bind with the same pair subscribe again.
        /// </summary>
        private void UnsubscribeAll()
        {
            for (int i = 0; i < subs.Count; i++) subs[i]?.Dispose();
            subs.Clear();
            bus = null;
            session = null;
            fsm = null;
        }

        /// <summary>
        /// With timestamps on, frame 42 in round 0 gives "[Flow F00042 r0] ". D5 pads to five
        /// digits, and larger frame counts print in full.
        /// </summary>
        private void Log(string msg)
        {
            if (verboseTimestamps)
                Debug.Log($"[Flow F{Time.frameCount:D5} r{roundIndex}] {msg}");
            else
                Debug.Log("[Flow] " + msg);
        }

        /// <summary>
        /// Same prefix as Log plus seconds since phaseStartTime to two decimals, e.g. "[Flow F00042
        /// r0 t+1.50]".
        /// </summary>
        private void LogTransition(string msg)
        {
            if (verboseTimestamps)
                Debug.Log($"[Flow F{Time.frameCount:D5} r{roundIndex} t+{Time.time - phaseStartTime:F2}] {msg}");
            else
                Debug.Log("[Flow] " + msg);
        }

        /// <summary>
        /// A 12-character id keeps its first 8 characters, ids of 8 or fewer pass unchanged, and
        /// null or empty gives "&lt;empty&gt;".
        /// </summary>
        private static string ShortId(string id)
        {
            if (string.IsNullOrEmpty(id)) return "<empty>";
            return id.Length <= 8 ? id : id.Substring(0, 8);
        }
    }
}
