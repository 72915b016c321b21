/*
 * Declares the event payloads published on the roulette event bus and the presentation FSM that
 * turns server phase changes into ordered Begin/End events. The session calls RequestPhase,
 * SyncToSnapshot and SyncRoundIndex from state updates. Each phase maps to a new Outer state whose
 * Enter publishes Begin events and whose ForceComplete publishes the matching End at most once.
 * Betting opens a round and Closed ends it. A Spinning-to-Payout change is held back until
 * NotifySpinSettled reports that the ball has landed, so Payout never shows before the ball stops.
 */
using Minigame.Shell.Fsm;
using UnityEngine;

namespace Roulette.Adapters
{
public enum RouletteEventKey
{
    RoundBegin, RoundEnd,
    BettingBegin, BettingEnd,
    SpinningBegin, SpinningEnd,
    BallSettlingBegin, BallSettlingEnd,
    BallDroppingBegin, BallDroppingEnd,
    BallLandedBegin, BallLandedEnd,
    PayoutBegin, PayoutEnd,
    IntermissionBegin, IntermissionEnd,
    WinningNumberRevealed,
}
public sealed class RouletteEventBus : EventBus
{
}
/// <summary>
/// Round events carry the FSM's round number. The spin and payout events below carry the winning
/// number, which is -1 while none has been set.
/// </summary>
public readonly struct RoundBegin
{
    public readonly int Round; public RoundBegin(int round) { Round = round; }
}
public readonly struct RoundEnd
{
    public readonly int Round; public RoundEnd(int round) { Round = round; }
}
public readonly struct BettingBegin
{
    public readonly int Round; public BettingBegin(int round) { Round = round; }
}
public readonly struct BettingEnd
{
    public readonly int Round; public BettingEnd(int round) { Round = round; }
}
public readonly struct SpinningBegin
{
    public readonly int WinningNumber; public SpinningBegin(int n) { WinningNumber = n; }
}
public readonly struct SpinningEnd
{
    public readonly int WinningNumber; public SpinningEnd(int n) { WinningNumber = n; }
}
public readonly struct BallSettlingBegin
{
    public readonly int WinningNumber; public BallSettlingBegin(int n) { WinningNumber = n; }
}
public readonly struct BallSettlingEnd
{
    public readonly int WinningNumber; public BallSettlingEnd(int n) { WinningNumber = n; }
}
public readonly struct BallDroppingBegin
{
    public readonly int WinningNumber; public BallDroppingBegin(int n) { WinningNumber = n; }
}
public readonly struct BallDroppingEnd
{
    public readonly int WinningNumber; public BallDroppingEnd(int n) { WinningNumber = n; }
}
public readonly struct BallLandedBegin
{
    public readonly int WinningNumber; public BallLandedBegin(int n) { WinningNumber = n; }
}
public readonly struct BallLandedEnd
{
    public readonly int WinningNumber; public BallLandedEnd(int n) { WinningNumber = n; }
}
public readonly struct PayoutBegin
{
    public readonly int WinningNumber; public PayoutBegin(int n) { WinningNumber = n; }
}
public readonly struct PayoutEnd
{
    public readonly int WinningNumber; public PayoutEnd(int n) { WinningNumber = n; }
}
public readonly struct IntermissionBegin
{
    public readonly int Round; public IntermissionBegin(int round) { Round = round; }
}
public readonly struct IntermissionEnd
{
    public readonly int Round; public IntermissionEnd(int round) { Round = round; }
}
public readonly struct WinningNumberRevealed
{
    public readonly int Number; public WinningNumberRevealed(int n) { Number = n; }
}
/// <summary>
/// The Colyseus session publishes this when joining fails, or when the room closes with a code
/// other than normal before disposal.
/// </summary>
public readonly struct SessionFaulted
{
    public readonly string Reason; public SessionFaulted(string reason) { Reason = reason; }
}
// Outer 6 種 (server phase 変化が trigger)。Inner は省略。
public abstract class RouletteOuterStateBase : OuterStateBase<RoulettePresentationFsm, RoulettePhase>
{
}
public sealed class RoulettePresentationFsm : PresentationFsmBase<RoulettePresentationFsm, RouletteOuterStateBase, RoulettePhase>
{
    /// <summary>
    /// Locally tracked round used in RoundBegin and RoundEnd. It follows serverRoundIndex whenever
    /// the server has sent a positive value.
    /// </summary>
    int roundIndex;
    int serverRoundIndex;
    /// <summary>
    /// True between a RoundBegin and its RoundEnd, so each begun round is ended at most once.
    /// </summary>
    bool roundOpen;
    bool spinBallSettled; // Ball の着地演出完了したら true
    // 遅延 Outer 遷移
    RoulettePhase? pendingPhase;

    public RoulettePresentationFsm(RouletteEventBus eventBus) : base(eventBus)
    {
        DebugLog = msg => Debug.Log(msg); // [FSM] <-> [Session] 時系列突合用
        // Starts in Waiting, the same as the schema's default phase, before any state arrives.
        StartFsm(new WaitingOuter());
    }

    // 現在ラウンド番号 (UI は ColyseusPvpSession.RoundIndex を使う。ここは FSM 内 Outer 用)
    public int RoundIndex => roundIndex;

    /// <summary>server state change で更新される当選番号。</summary>
    public int WinningNumber { get; set; } = -1;

    /// <summary>server phase 変化を通知。Spinning 中の Payout は着地演出完了まで遅延 (見た目順序保護)。</summary>
    public void RequestPhase(RoulettePhase next)
    {
        // Only Spinning to Payout before the ball settles is deferred. Any other request,
        // including one that arrives while a Payout is pending, drops the pending Payout and
        // transitions immediately.
        if (next == RoulettePhase.Payout && CurrentOuter is SpinningOuter && !spinBallSettled)
        {
            pendingPhase = next;
            DebugLog?.Invoke("[FSM] DEFER Spinning→Payout (ball未着地、原則5)");
            return;
        }
        pendingPhase = null;
        // Each new spin starts unsettled, so the next Payout waits for that spin's landing.
        if (next == RoulettePhase.Spinning) { spinBallSettled = false; }
        DoTransition(next);
    }

    /// <summary>初回 state (isFirst) 反映用の遅延なし同期。</summary>
    public void SyncToSnapshot(RoulettePhase target)
    {
        DoSyncToSnapshot(target, true);
    }

    // server roundIndex を採用 (負値は無視)
    public void SyncRoundIndex(int serverValue)
    {
        // A negative value keeps the last stored index. A stored 0 makes BeginNewRound fall back
        // to local counting.
        if (serverValue >= 0) { serverRoundIndex = serverValue; }
    }

    /// <summary>Ball の着地演出完了を通知。遅延 Outer 遷移の再開契機。</summary>
    public void NotifySpinSettled(int landedNumber)
    {
        // The flag is set even outside Spinning. In that case the cast yields null and only a
        // pending phase, if any, is applied.
        spinBallSettled = true;
        (CurrentOuter as SpinningOuter)?.OnSpinSettled(this);
        if (pendingPhase.HasValue)
        {
            RoulettePhase p = pendingPhase.Value;
            // Cleared before transitioning so the deferred phase is applied only once.
            pendingPhase = null;
            DebugLog?.Invoke($"[FSM] ball settled → apply deferred {p}");
            DoTransition(p);
        }
    }

    internal void BeginNewRound()
    {
        // An open round is closed first, so RoundEnd always comes before the next RoundBegin.
        // Example: with serverRoundIndex 7 the round becomes 7; with 0 after round 3 it becomes 4.
        if (roundOpen) { Publish(new RoundEnd(roundIndex)); }
        roundIndex = serverRoundIndex > 0 ? serverRoundIndex : roundIndex + 1;
        roundOpen = true;
        Publish(new RoundBegin(roundIndex));
    }

    internal void CloseRound()
    {
        // Repeated Closed entries, or a round that was never opened, publish nothing.
        if (!roundOpen) { return; }
        roundOpen = false;
        Publish(new RoundEnd(roundIndex));
    }

    internal int CurrentRound => roundIndex;

    /// <summary>
    /// A fresh Outer instance per transition, so each instance's open flag starts out false. An
    /// unknown phase yields null.
    /// </summary>
    protected override RouletteOuterStateBase SelectOuterFor(RoulettePhase p)
    {
        switch (p)
        {
            case RoulettePhase.Waiting: return new WaitingOuter();
            case RoulettePhase.Betting: return new BettingOuter();
            case RoulettePhase.Spinning: return new SpinningOuter();
            case RoulettePhase.Payout: return new PayoutOuter();
            case RoulettePhase.Intermission: return new IntermissionOuter();
            case RoulettePhase.Closed: return new ClosedOuter();
            default: return null;
        }
    }
}

// ---- Outer 6 種 ----

public sealed class WaitingOuter : RouletteOuterStateBase
{
    public override string Name => "Waiting";
    public override RoulettePhase Phase => RoulettePhase.Waiting;
}

public sealed class BettingOuter : RouletteOuterStateBase
{
    public override string Name => "Betting";
    public override RoulettePhase Phase => RoulettePhase.Betting;
    bool open;

    public override void Enter(RoulettePresentationFsm fsm)
    {
        // BeginNewRound runs first so that RoundBegin comes before BettingBegin and both carry the
        // new round number.
        fsm.BeginNewRound();
        open = true;
        fsm.Publish(new BettingBegin(fsm.CurrentRound));
    }

    public override void ForceComplete(RoulettePresentationFsm fsm)
    {
        // The open flag makes BettingEnd fire at most once per instance; the other Outers use the
        // same guard.
        if (!open) { return; }
        open = false;
        fsm.Publish(new BettingEnd(fsm.CurrentRound));
    }
}

public sealed class SpinningOuter : RouletteOuterStateBase
{
    public override string Name => "Spinning";
    public override RoulettePhase Phase => RoulettePhase.Spinning;
    bool open;

    public override void Enter(RoulettePresentationFsm fsm)
    {
        open = true;
        // WinningNumberRevealed is published before SpinningBegin, and both use the number stored
        // from the latest state update.
        fsm.Publish(new WinningNumberRevealed(fsm.WinningNumber));
        fsm.Publish(new SpinningBegin(fsm.WinningNumber));
        // SpinningEnd は Ball 着地演出完了に駆動 (NotifySpinSettled 経由、見た目順序保護)
    }

    public override void ForceComplete(RoulettePresentationFsm fsm)
    {
        if (!open) { return; }
        open = false;
        fsm.Publish(new SpinningEnd(fsm.WinningNumber));
    }

    public void OnSpinSettled(RoulettePresentationFsm fsm)
    {
        // Shares the open flag with ForceComplete, so SpinningEnd is published once, whichever of
        // the two runs first.
        if (!open) { return; }
        open = false;
        fsm.Publish(new SpinningEnd(fsm.WinningNumber)); // ball 着地演出完了 → Payout へ進める合図
    }
}

public sealed class PayoutOuter : RouletteOuterStateBase
{
    public override string Name => "Payout";
    public override RoulettePhase Phase => RoulettePhase.Payout;
    bool open;

    public override void Enter(RoulettePresentationFsm fsm)
    {
        open = true;
        fsm.Publish(new PayoutBegin(fsm.WinningNumber));
    }

    public override void ForceComplete(RoulettePresentationFsm fsm)
    {
        if (!open) { return; }
        open = false;
        fsm.Publish(new PayoutEnd(fsm.WinningNumber));
    }
}

public sealed class IntermissionOuter : RouletteOuterStateBase
{
    public override string Name => "Intermission";
    public override RoulettePhase Phase => RoulettePhase.Intermission;
    bool open;

    public override void Enter(RoulettePresentationFsm fsm)
    {
        open = true;
        fsm.Publish(new IntermissionBegin(fsm.CurrentRound));
    }

    public override void ForceComplete(RoulettePresentationFsm fsm)
    {
        if (!open) { return; }
        open = false;
        fsm.Publish(new IntermissionEnd(fsm.CurrentRound));
    }
}

public sealed class ClosedOuter : RouletteOuterStateBase
{
    public override string Name => "Closed";
    public override RoulettePhase Phase => RoulettePhase.Closed;

    public override void Enter(RoulettePresentationFsm fsm)
    {
        // Entering Closed ends the open round without starting another.
        fsm.CloseRound();
    }
}
}
