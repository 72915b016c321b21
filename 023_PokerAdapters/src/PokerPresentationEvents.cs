/*
 * Payload types for the poker presentation bus: immutable structs set only through their
 * constructors, mostly paired as Begin and End around one animation, delay or step, with seats
 * given as int indices. Outer states such as the Bet and Closed shells publish them through the
 * fsm. Array fields keep the array reference passed to the constructor, so sender and receivers
 * share the same array. Timed steps carry their length as a float in Seconds, DelaySeconds or
 * DurationSec.
 */
using Poker.Logic;

namespace Poker.Adapters
{
    public readonly struct RoundBegin { public readonly int RoundIndex; public RoundBegin(int r) => RoundIndex = r; }
    public readonly struct RoundEnd { public readonly int RoundIndex; public RoundEnd(int r) => RoundIndex = r; }

    /// <summary>
    /// Published by the Bet and Closed shells on entry with their own phase; the Bet shell also
    /// publishes it on EnterResumed.
    /// </summary>
    public readonly struct PhaseEnter { public readonly RoundPhase Phase; public PhaseEnter(RoundPhase p) => Phase = p; }
    /// <summary>
    /// Published on Exit with the same phase as the matching PhaseEnter.
    /// </summary>
    public readonly struct PhaseExit { public readonly RoundPhase Phase; public PhaseExit(RoundPhase p) => Phase = p; }

    /// <summary>
    /// Carries no data; per-seat charges and the resulting pot travel in AntePlayerCharged and
    /// AnteCollectEnd.
    /// </summary>
    public readonly struct AnteCollectBegin { }
    /// <summary>
    /// The constructor's s, a and p map to Seat, Amount and PotAfter in that order, stored as
    /// given.
    /// </summary>
    public readonly struct AntePlayerCharged { public readonly int Seat; public readonly int Amount; public readonly int PotAfter; public AntePlayerCharged(int s, int a, int p) { Seat = s; Amount = a; PotAfter = p; } }
    public readonly struct AnteCollectEnd { public readonly int PotAfter; public AnteCollectEnd(int p) => PotAfter = p; }

    // ────── 发牌 ──────
    public readonly struct DealBegin { public readonly int[] ActiveSeats; public DealBegin(int[] s) => ActiveSeats = s; }
    public readonly struct DealEnd { }
    /// <summary>
    /// DealCardBegin carries the dealt Card while DealCardEnd only repeats Seat and HandIdx, so a
    /// receiver that needs the card must keep it from Begin.
    /// </summary>
    public readonly struct DealCardBegin { public readonly int Seat; public readonly int HandIdx; public readonly Card Card; public DealCardBegin(int s, int h, Card c) { Seat = s; HandIdx = h; Card = c; } }
    public readonly struct DealCardEnd { public readonly int Seat; public readonly int HandIdx; public DealCardEnd(int s, int h) { Seat = s; HandIdx = h; } }

    // ────── 博弈 ──────
    public readonly struct TurnBegin { public readonly int Seat; public readonly string DecisionId; public readonly string DecisionType; public TurnBegin(int s, string id, string ty) { Seat = s; DecisionId = id; DecisionType = ty; } }
    /// <summary>
    /// The Bet shell publishes TurnEnd for the previous actor before TurnBegin for the next one,
    /// and also a TurnEnd when forcing the bet round to complete.
    /// </summary>
    public readonly struct TurnEnd { public readonly int Seat; public TurnEnd(int s) => Seat = s; }

    /// <summary>
    /// Amount is the increase in a seat's current bet, not the new total; the Bet shell publishes
    /// this and BetPlaceEnd back to back with the same seat and amount.
    /// </summary>
    public readonly struct BetPlaceBegin { public readonly int Seat; public readonly int Amount; public BetPlaceBegin(int s, int a) { Seat = s; Amount = a; } }
    public readonly struct BetPlaceEnd { public readonly int Seat; public readonly int Amount; public BetPlaceEnd(int s, int a) { Seat = s; Amount = a; } }

    // ────── 下注阶段 ──────
    public readonly struct ChipPlaceAnimBegin   { public readonly int Seat; public readonly int Amount; public ChipPlaceAnimBegin(int s, int a) { Seat = s; Amount = a; } }
    /// <summary>
    /// Repeats the Begin's seat and amount, so a receiver can match the pair without keeping state.
    /// </summary>
    public readonly struct ChipPlaceAnimEnd     { public readonly int Seat; public readonly int Amount; public ChipPlaceAnimEnd(int s, int a) { Seat = s; Amount = a; } }
    /// <summary>
    /// Carries a previewed amount for a seat; nothing in this type ties it to a placed bet.
    /// </summary>
    public readonly struct BetSliderPreviewChanged { public readonly int Seat; public readonly int Amount; public BetSliderPreviewChanged(int s, int a) { Seat = s; Amount = a; } }

    // ────── 回合 ──────
    public readonly struct BetTurnBegin  { public readonly int Seat; public readonly string DecisionId; public BetTurnBegin(int s, string id) { Seat = s; DecisionId = id; } }
    /// <summary>
    /// Like TurnEnd, the End events for bet and draw turns carry only the seat; the decision id
    /// travels only in the matching Begin.
    /// </summary>
    public readonly struct BetTurnEnd    { public readonly int Seat; public BetTurnEnd(int s) => Seat = s; }
    public readonly struct DrawTurnBegin { public readonly int Seat; public readonly string DecisionId; public DrawTurnBegin(int s, string id) { Seat = s; DecisionId = id; } }
    public readonly struct DrawTurnEnd   { public readonly int Seat; public DrawTurnEnd(int s) => Seat = s; }

    // ────── 选牌 ──────
    public readonly struct DrawSelectBegin       { public readonly int Seat; public DrawSelectBegin(int s) => Seat = s; }
    /// <summary>
    /// Mask is a byte passed through as given; its bits are not read in this type.
    /// </summary>
    public readonly struct DrawSelectionChanged  { public readonly int Seat; public readonly byte Mask; public DrawSelectionChanged(int s, byte m) { Seat = s; Mask = m; } }
    /// <summary>
    /// FinalMask has the same byte form as the Mask of DrawSelectionChanged.
    /// </summary>
    public readonly struct DrawSelectEnd         { public readonly int Seat; public readonly byte FinalMask; public DrawSelectEnd(int s, byte m) { Seat = s; FinalMask = m; } }

    // ────── 弃牌 ──────
    public readonly struct DrawDiscardBegin { public readonly int Seat; public readonly int[] Indices; public DrawDiscardBegin(int s, int[] i) { Seat = s; Indices = i; } }
    /// <summary>
    /// Names one hand index for a seat, while DrawDiscardBegin lists the indices as an int array
    /// held by reference.
    /// </summary>
    public readonly struct DrawDiscardCard  { public readonly int Seat; public readonly int HandIdx; public DrawDiscardCard(int s, int h) { Seat = s; HandIdx = h; } }
    public readonly struct DrawDiscardEnd   { public readonly int Seat; public DrawDiscardEnd(int s) => Seat = s; }

    // ────── 补牌 ──────
    public readonly struct DrawReplaceBegin { public readonly int Seat; public readonly int[] Indices; public DrawReplaceBegin(int s, int[] i) { Seat = s; Indices = i; } }
    /// <summary>
    /// Carries the replacement Card for one hand index; DrawReplaceEnd carries only the seat.
    /// </summary>
    public readonly struct DrawReplaceCard  { public readonly int Seat; public readonly int HandIdx; public readonly Card Card; public DrawReplaceCard(int s, int h, Card c) { Seat = s; HandIdx = h; Card = c; } }
    public readonly struct DrawReplaceEnd   { public readonly int Seat; public DrawReplaceEnd(int s) => Seat = s; }

    // ────── TurnEndDisplay ──────
    public readonly struct TurnEndDisplayBegin { public readonly int Seat; public readonly float DurationSec; public TurnEndDisplayBegin(int s, float d) { Seat = s; DurationSec = d; } }
    /// <summary>
    /// The display length is in DurationSec on the Begin; the End repeats only the seat.
    /// </summary>
    public readonly struct TurnEndDisplayEnd   { public readonly int Seat; public TurnEndDisplayEnd(int s) => Seat = s; }

    // ────── BetActionBadge ──────
    public readonly struct BetActionBadgeBegin { public readonly int Seat; public readonly string Action; public readonly float DurationSec; public BetActionBadgeBegin(int s, string a, float d) { Seat = s; Action = a ?? ""; DurationSec = d; } }
    /// <summary>
    /// Both badge constructors turn a null action into an empty string, so an Action passed as null
    /// arrives as "".
    /// </summary>
    public readonly struct BetActionBadgeEnd   { public readonly int Seat; public readonly string Action; public BetActionBadgeEnd(int s, string a) { Seat = s; Action = a ?? ""; } }

    // ────── NPC 思考 ──────
    public readonly struct NpcThinkBegin { public readonly int Seat; public readonly float DurationSec; public readonly string DecisionType; public NpcThinkBegin(int s, float d, string t) { Seat = s; DurationSec = d; DecisionType = t ?? ""; } }
    /// <summary>
    /// As with the badge events, a null DecisionType is stored as an empty string.
    /// </summary>
    public readonly struct NpcThinkEnd   { public readonly int Seat; public readonly string DecisionType; public NpcThinkEnd(int s, string t) { Seat = s; DecisionType = t ?? ""; } }

    // ────── 比牌 ──────
    public readonly struct ShowdownBegin { public readonly int[] ActiveSeats; public ShowdownBegin(int[] s) => ActiveSeats = s; }
    /// <summary>
    /// Carries no data; the seats taking part are in ShowdownBegin.
    /// </summary>
    public readonly struct ShowdownEnd { }
    /// <summary>
    /// Reveal begin names only the seat; the ranking and its text come with RevealEnd.
    /// </summary>
    public readonly struct RevealBegin { public readonly int Seat; public RevealBegin(int s) => Seat = s; }
    /// <summary>
    /// HandDescription is stored as given, without the null-to-empty step used by the badge and
    /// think events.
    /// </summary>
    public readonly struct RevealEnd  { public readonly int Seat; public readonly HandRanking HandRank; public readonly string HandDescription; public RevealEnd(int s, HandRanking r, string d) { Seat = s; HandRank = r; HandDescription = d; } }

    // ────── 派奖 ──────
    public readonly struct PotDistributeBegin { public readonly int[] Winners; public readonly int TotalPot; public PotDistributeBegin(int[] w, int p) { Winners = w; TotalPot = p; } }
    /// <summary>
    /// Carries no data; winners and the total pot come with PotDistributeBegin and each seat's
    /// share with PotAwarded.
    /// </summary>
    public readonly struct PotDistributeEnd { }
    /// <summary>
    /// ChipsAfter is stored next to the awarded Amount, so a receiver can show the new count
    /// without adding it up.
    /// </summary>
    public readonly struct PotAwarded { public readonly int Seat; public readonly int Amount; public readonly int ChipsAfter; public PotAwarded(int s, int a, int c) { Seat = s; Amount = a; ChipsAfter = c; } }

    // ────── BustOut ──────
    public readonly struct BustOutBegin { public readonly int Seat; public BustOutBegin(int s) => Seat = s; }
    public readonly struct BustOutEnd { public readonly int Seat; public BustOutEnd(int s) => Seat = s; }

    // ────── Reconnect ──────
    public readonly struct ReconnectBegin { public readonly int Attempt; public ReconnectBegin(int a) => Attempt = a; }
    /// <summary>
    /// A null Reason becomes an empty string here, while ReconnectFailed keeps its Reason as given.
    /// </summary>
    public readonly struct ReconnectEnd   { public readonly bool Success; public readonly string Reason; public ReconnectEnd(bool s, string r) { Success = s; Reason = r ?? ""; } }
    public readonly struct ReconnectFailed { public readonly string Reason; public ReconnectFailed(string r) => Reason = r; }
    public readonly struct ReconnectSucceeded { }

    // ────── ChipFly ──────
    public readonly struct ChipsToWinnerBegin { public readonly int[] WinnerSeats; public readonly int TotalPot; public ChipsToWinnerBegin(int[] w, int p) { WinnerSeats = w; TotalPot = p; } }
    /// <summary>
    /// Repeats the winner seats without the pot total.
    /// </summary>
    public readonly struct ChipsToWinnerEnd { public readonly int[] WinnerSeats; public ChipsToWinnerEnd(int[] w) => WinnerSeats = w; }

    // ── 開局動畫 ──
    public readonly struct MatchingDisplayBegin { }
    public readonly struct MatchingDisplayEnd { }
    /// <summary>
    /// Opening-sequence markers: delays carry Seconds and the intro carries DurationSec on the
    /// Begin only; each End here carries no data.
    /// </summary>
    public readonly struct PostMatchingDelayBegin { public readonly float Seconds; public PostMatchingDelayBegin(float s) => Seconds = s; }
    public readonly struct PostMatchingDelayEnd { }
    public readonly struct StartIntroBegin        { public readonly float DurationSec; public StartIntroBegin(float s) => DurationSec = s; }
    public readonly struct StartIntroEnd { }
    public readonly struct PreDealDelayBegin      { public readonly float Seconds; public PreDealDelayBegin(float s) => Seconds = s; }
    public readonly struct PreDealDelayEnd { }
    public readonly struct PostDealDelayBegin     { public readonly float Seconds; public PostDealDelayBegin(float s) => Seconds = s; }
    public readonly struct PostDealDelayEnd { }

    // ── 選牌動畫 ──
    public readonly struct CardSelectIntroBegin   { public readonly float DurationSec; public CardSelectIntroBegin(float s) => DurationSec = s; }
    public readonly struct CardSelectIntroEnd { }
    /// <summary>
    /// The reveal wait is given as DelaySeconds rather than a duration.
    /// </summary>
    public readonly struct DrawButtonRevealBegin  { public readonly float DelaySeconds; public DrawButtonRevealBegin(float s) => DelaySeconds = s; }
    public readonly struct DrawButtonRevealEnd { }

    // ── 下注動畫 ──
    public readonly struct BetTimeIntroBegin      { public readonly float DurationSec; public BetTimeIntroBegin(float s) => DurationSec = s; }
    public readonly struct BetTimeIntroEnd { }
    /// <summary>
    /// As with the draw button, the wait is DelaySeconds; BetButtonRevealEnd carries no data.
    /// </summary>
    public readonly struct BetButtonRevealBegin   { public readonly float DelaySeconds; public BetButtonRevealBegin(float s) => DelaySeconds = s; }
    public readonly struct BetButtonRevealEnd { }
    /// <summary>
    /// DuelBadgeBegin carries only a display length; no seat is named.
    /// </summary>
    public readonly struct DuelBadgeBegin         { public readonly float DurationSec; public DuelBadgeBegin(float s) => DurationSec = s; }
    public readonly struct DuelBadgeEnd { }

    // ── 比牌延遲 ──
    public readonly struct PreHandRankDelayBegin  { public readonly float Seconds; public PreHandRankDelayBegin(float s) => Seconds = s; }
    public readonly struct PreHandRankDelayEnd { }

    // ── 贏牌/輸牌展示 ──
    public readonly struct HandRankRevealBegin    { public readonly float DurationSec; public HandRankRevealBegin(float s) => DurationSec = s; }
    /// <summary>
    /// HandRankReveal has only a length; rankings per seat travel in RevealEnd.
    /// </summary>
    public readonly struct HandRankRevealEnd { }
    public readonly struct PreWinLoseDelayBegin   { public readonly float Seconds; public PreWinLoseDelayBegin(float s) => Seconds = s; }
    public readonly struct PreWinLoseDelayEnd { }
    /// <summary>
    /// WinnerSeats holds the caller's array by reference; WinLoseRevealEnd carries nothing.
    /// </summary>
    public readonly struct WinLoseRevealBegin     { public readonly int[] WinnerSeats; public WinLoseRevealBegin(int[] w) => WinnerSeats = w; }
    public readonly struct WinLoseRevealEnd { }

    // ── 籌碼飛行 ──
    public readonly struct PreChipMoveDelayBegin  { public readonly float Seconds; public PreChipMoveDelayBegin(float s) => Seconds = s; }
    public readonly struct PreChipMoveDelayEnd { }
    // Pot 淡出.
    public readonly struct ChipFadeOutBegin       { public readonly int Seat; public readonly int Denomination; public readonly bool IsPersistent; public ChipFadeOutBegin(int seat, int denom, bool persistent) { Seat = seat; Denomination = denom; IsPersistent = persistent; } }
    /// <summary>
    /// Each chip fade and on-field End repeats the Begin's seat, denomination and persistence flag,
    /// so Begin and End can be matched by those three values.
    /// </summary>
    public readonly struct ChipFadeOutEnd         { public readonly int Seat; public readonly int Denomination; public readonly bool IsPersistent; public ChipFadeOutEnd(int seat, int denom, bool persistent) { Seat = seat; Denomination = denom; IsPersistent = persistent; } }
    // Pot 籌碼常駐桌面.
    public readonly struct ChipOnFieldBegin       { public readonly int Seat; public readonly int Denomination; public readonly bool IsPersistent; public ChipOnFieldBegin(int seat, int denom, bool persistent) { Seat = seat; Denomination = denom; IsPersistent = persistent; } }
    /// <summary>
    /// IsPersistent is set from the constructor's persistent argument; nothing in these types acts
    /// on it.
    /// </summary>
    public readonly struct ChipOnFieldEnd         { public readonly int Seat; public readonly int Denomination; public readonly bool IsPersistent; public ChipOnFieldEnd(int seat, int denom, bool persistent) { Seat = seat; Denomination = denom; IsPersistent = persistent; } }
    // Pot 淡入.
    public readonly struct ChipFadeInBegin        { public readonly int Seat; public readonly int Denomination; public readonly bool IsPersistent; public ChipFadeInBegin(int seat, int denom, bool persistent) { Seat = seat; Denomination = denom; IsPersistent = persistent; } }
    public readonly struct ChipFadeInEnd          { public readonly int Seat; public readonly int Denomination; public readonly bool IsPersistent; public ChipFadeInEnd(int seat, int denom, bool persistent) { Seat = seat; Denomination = denom; IsPersistent = persistent; } }
}
