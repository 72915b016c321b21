/*
 * Defines the immutable payload structs for a baccarat round's events, grouped as round, phase,
 * bet, card, settle, reconnect, legacy effect and deal-queue messages. Most come in Begin/End
 * pairs naming the two edges of one stage, and several pairs put data on only one edge, so a
 * listener that needs it on the other edge must keep it itself. Every field is readonly and set
 * only through the constructor, with no range or null checks, so values arrive exactly as passed.
 * Empty structs carry no data: the type alone is the signal.
 */
using Baccarat.Logic;

namespace Baccarat.Adapters
{
    // ===================================================================
    // §3.3 payload 総表
    // ===================================================================
    // 順序: Round / Phase / Bet / Card / Settle / Reconnect / Vfx-legacy
    // ===================================================================

    // ---------- §3.3.1 Round ----------
    public readonly struct RoundBegin          { public readonly int RoundIndex; public RoundBegin(int r) => RoundIndex = r; }
    /// <summary>
    /// Holds only the index, like RoundBegin, so a listener can pair the two edges of a round by
    /// comparing RoundIndex.
    /// </summary>
    public readonly struct RoundEnd            { public readonly int RoundIndex; public RoundEnd(int r) => RoundIndex = r; }

    // ---------- §3.3.2 Phase ----------
    public readonly struct PhaseEnter          { public readonly RoundPhase Phase; public PhaseEnter(RoundPhase p) => Phase = p; }
    /// <summary>
    /// Carries the same RoundPhase field as PhaseEnter, so enter and exit handlers can switch on
    /// one enum.
    /// </summary>
    public readonly struct PhaseExit           { public readonly RoundPhase Phase; public PhaseExit(RoundPhase p) => Phase = p; }
    /// <summary>
    /// From here to BetSummaryEnd, every struct except BetAcceptingBegin is an empty marker whose
    /// type alone tells listeners which stage edge was reached.
    /// </summary>
    public readonly struct MatchingDisplayBegin { }
    public readonly struct MatchingDisplayEnd  { }
    public readonly struct BetTimeIntroBegin   { }
    public readonly struct BetTimeIntroEnd     { }
    public readonly struct BetButtonRevealBegin { }
    public readonly struct BetButtonRevealEnd  { }
    /// <summary>
    /// DeadlineMs is unsigned, so it cannot hold a negative value; a default-constructed instance
    /// carries 0, and BetAcceptingEnd repeats none of it.
    /// </summary>
    public readonly struct BetAcceptingBegin   { public readonly uint DeadlineMs; public BetAcceptingBegin(uint d) => DeadlineMs = d; }
    public readonly struct BetAcceptingEnd     { }
    public readonly struct BetCloseBegin       { }
    public readonly struct BetCloseEnd         { }
    public readonly struct BetSummaryBegin     { }
    public readonly struct BetSummaryEnd       { }

    // ---------- §3.3.3 Bet ----------
    public readonly struct BetPlaceBegin       { public readonly int Seat; public readonly BettingSide Side; public readonly int Amount; public BetPlaceBegin(int s, BettingSide sd, int a) { Seat = s; Side = sd; Amount = a; } }
    /// <summary>
    /// Repeats the seat, side and amount of the placement, so a listener handling only the End edge
    /// still has the whole bet without keeping state from BetPlaceBegin.
    /// </summary>
    public readonly struct BetPlaceEnd         { public readonly int Seat; public readonly BettingSide Side; public readonly int Amount; public BetPlaceEnd(int s, BettingSide sd, int a) { Seat = s; Side = sd; Amount = a; } }
    /// <summary>
    /// Undo payloads share the placement's shape; Amount is a plain int stored unchecked, so zero
    /// or negative values pass through as given.
    /// </summary>
    public readonly struct BetUndoBegin        { public readonly int Seat; public readonly BettingSide Side; public readonly int Amount; public BetUndoBegin(int s, BettingSide sd, int a) { Seat = s; Side = sd; Amount = a; } }
    public readonly struct BetUndoEnd          { public readonly int Seat; public readonly BettingSide Side; public readonly int Amount; public BetUndoEnd(int s, BettingSide sd, int a) { Seat = s; Side = sd; Amount = a; } }
    public readonly struct ChipPlaceAnimBegin  { public readonly int Seat; public readonly BettingSide Side; public readonly int Amount; public ChipPlaceAnimBegin(int s, BettingSide sd, int a) { Seat = s; Side = sd; Amount = a; } }
    public readonly struct ChipPlaceAnimEnd    { public readonly int Seat; public readonly BettingSide Side; public readonly int Amount; public ChipPlaceAnimEnd(int s, BettingSide sd, int a) { Seat = s; Side = sd; Amount = a; } }

    // ---------- §3.3.4 Card ----------
    public readonly struct DealBegin           { }
    public readonly struct DealEnd             { }
    public readonly struct ShoeIntroBegin      { }
    public readonly struct ShoeIntroEnd        { }
    /// <summary>
    /// Only this struct in the card group carries the Card itself; every later per-card event names
    /// the card by IsBanker and CardIdx alone, so a listener that needs the face value has to keep
    /// it from here.
    /// </summary>
    public readonly struct DealCardBegin       { public readonly bool IsBanker; public readonly int CardIdx; public readonly Card Card; public DealCardBegin(bool b, int i, Card c) { IsBanker = b; CardIdx = i; Card = c; } }
    /// <summary>
    /// The IsBanker and CardIdx pair is the key shared by every per-card Begin/End event below: the
    /// flag is true for banker cards and the index picks the card within that hand.
    /// </summary>
    public readonly struct DealCardEnd         { public readonly bool IsBanker; public readonly int CardIdx;                  public DealCardEnd(bool b, int i)        { IsBanker = b; CardIdx = i; } }
    public readonly struct CardFlipBegin       { public readonly bool IsBanker; public readonly int CardIdx;                  public CardFlipBegin(bool b, int i)      { IsBanker = b; CardIdx = i; } }
    public readonly struct CardFlipEnd         { public readonly bool IsBanker; public readonly int CardIdx;                  public CardFlipEnd(bool b, int i)        { IsBanker = b; CardIdx = i; } }
    public readonly struct DramaWaitBegin      { public readonly bool IsBanker; public readonly int CardIdx;                  public DramaWaitBegin(bool b, int i)     { IsBanker = b; CardIdx = i; } }
    public readonly struct DramaWaitEnd        { public readonly bool IsBanker; public readonly int CardIdx;                  public DramaWaitEnd(bool b, int i)       { IsBanker = b; CardIdx = i; } }
    public readonly struct DuelBadgeBegin      { public readonly bool IsBanker; public readonly int CardIdx;                  public DuelBadgeBegin(bool b, int i)     { IsBanker = b; CardIdx = i; } }
    public readonly struct DuelBadgeEnd        { public readonly bool IsBanker; public readonly int CardIdx;                  public DuelBadgeEnd(bool b, int i)       { IsBanker = b; CardIdx = i; } }
    public readonly struct CardRevealBegin     { public readonly bool IsBanker; public readonly int CardIdx;                  public CardRevealBegin(bool b, int i)    { IsBanker = b; CardIdx = i; } }
    public readonly struct CardRevealEnd       { public readonly bool IsBanker; public readonly int CardIdx;                  public CardRevealEnd(bool b, int i)      { IsBanker = b; CardIdx = i; } }
    public readonly struct CardSettleBegin     { public readonly bool IsBanker; public readonly int CardIdx;                  public CardSettleBegin(bool b, int i)    { IsBanker = b; CardIdx = i; } }
    public readonly struct CardSettleEnd       { public readonly bool IsBanker; public readonly int CardIdx;                  public CardSettleEnd(bool b, int i)      { IsBanker = b; CardIdx = i; } }
    public readonly struct NaturalCheckBegin   { }
    /// <summary>
    /// The two flags are independent, so both hands can be reported natural at once;
    /// NaturalCheckBegin carries no data.
    /// </summary>
    public readonly struct NaturalCheckEnd     { public readonly bool PlayerNatural; public readonly bool BankerNatural;     public NaturalCheckEnd(bool p, bool b)   { PlayerNatural = p; BankerNatural = b; } }
    public readonly struct PlayerThirdCheckBegin { }
    /// <summary>
    /// WillDraw is the outcome of the player's third-card check, so it exists only on the End edge.
    /// </summary>
    public readonly struct PlayerThirdCheckEnd { public readonly bool WillDraw;                                              public PlayerThirdCheckEnd(bool d)       { WillDraw = d; } }
    /// <summary>
    /// Stores the constructor argument skipDeal as Skipped; PlayerThirdDealEnd carries neither it
    /// nor the card.
    /// </summary>
    public readonly struct PlayerThirdDealBegin{ public readonly bool Skipped;                                               public PlayerThirdDealBegin(bool skipDeal) { Skipped = skipDeal; } }
    public readonly struct PlayerThirdDealEnd  { }
    public readonly struct BankerThirdCheckBegin { }
    /// <summary>
    /// Mirrors the player check: WillDraw arrives only on the End edge, and the banker deal pair
    /// below follows the same Skipped pattern.
    /// </summary>
    public readonly struct BankerThirdCheckEnd { public readonly bool WillDraw;                                              public BankerThirdCheckEnd(bool d)       { WillDraw = d; } }
    public readonly struct BankerThirdDealBegin{ public readonly bool Skipped;                                               public BankerThirdDealBegin(bool skipDeal) { Skipped = skipDeal; } }
    public readonly struct BankerThirdDealEnd  { }

    // ---------- §3.3.5 Settle ----------
    public readonly struct SettleBegin         { }
    /// <summary>
    /// Totals and winner are stored as given with no check between them, so a listener showing both
    /// relies on the sender to keep them in agreement.
    /// </summary>
    public readonly struct SettleEnd           { public readonly int PlayerTotal; public readonly int BankerTotal; public readonly WinningSide Side; public SettleEnd(int p, int b, WinningSide s) { PlayerTotal = p; BankerTotal = b; Side = s; } }
    public readonly struct ShowdownBegin       { }
    public readonly struct ShowdownEnd         { }
    public readonly struct TotalRevealBegin    { }
    public readonly struct TotalRevealEnd      { }
    /// <summary>
    /// Only the Begin edge names the winning side; WinnerBadgeEnd is empty, so a listener keeps
    /// Side if it needs it when the badge ends.
    /// </summary>
    public readonly struct WinnerBadgeBegin    { public readonly WinningSide Side; public WinnerBadgeBegin(WinningSide s) => Side = s; }
    public readonly struct WinnerBadgeEnd      { }
    public readonly struct CommissionCalcBegin { }
    public readonly struct CommissionCalcEnd   { }
    public readonly struct PayoutFlightBegin   { }
    public readonly struct PayoutFlightEnd     { }
    public readonly struct CardExitBegin       { }
    public readonly struct CardExitEnd         { }
    /// <summary>
    /// These chip and bust-out pairs carry only a seat number, and each End repeats it so the two
    /// edges of one seat's effect can be matched.
    /// </summary>
    public readonly struct ChipFadeInBegin     { public readonly int Seat; public ChipFadeInBegin(int s)  => Seat = s; }
    public readonly struct ChipFadeInEnd       { public readonly int Seat; public ChipFadeInEnd(int s)    => Seat = s; }
    public readonly struct ChipOnFieldBegin    { public readonly int Seat; public ChipOnFieldBegin(int s) => Seat = s; }
    public readonly struct ChipOnFieldEnd      { public readonly int Seat; public ChipOnFieldEnd(int s)   => Seat = s; }
    public readonly struct ChipFadeOutBegin    { public readonly int Seat; public ChipFadeOutBegin(int s) => Seat = s; }
    public readonly struct ChipFadeOutEnd      { public readonly int Seat; public ChipFadeOutEnd(int s)   => Seat = s; }
    public readonly struct BustOutBegin        { public readonly int Seat; public BustOutBegin(int s)     => Seat = s; }
    public readonly struct BustOutEnd          { public readonly int Seat; public BustOutEnd(int s)       => Seat = s; }

    // ---------- §3.3.6 Reconnect ----------
    public readonly struct ReconnectBegin      { }
    /// <summary>
    /// ReconnectEnd reports the outcome as a flag, while ReconnectSucceeded and the legacy
    /// ReconnectFailed report it by type, so a listener can use either style.
    /// </summary>
    public readonly struct ReconnectEnd        { public readonly bool Succeeded; public ReconnectEnd(bool s) => Succeeded = s; }
    public readonly struct ReconnectSucceeded  { }

    // ---------- §3.3.7 Vfx (legacy) ----------
    public readonly struct BetPlayerChanged    { public readonly int Seat; public readonly int Amount; public BetPlayerChanged(int s, int a)  { Seat = s; Amount = a; } }
    /// <summary>
    /// Legacy bet events encode the side in the struct type instead of a BettingSide field, giving
    /// one type per side with the same seat and amount fields.
    /// </summary>
    public readonly struct BetBankerChanged    { public readonly int Seat; public readonly int Amount; public BetBankerChanged(int s, int a)  { Seat = s; Amount = a; } }
    public readonly struct BetTieChanged       { public readonly int Seat; public readonly int Amount; public BetTieChanged(int s, int a)     { Seat = s; Amount = a; } }
    /// <summary>
    /// Unlike the other bet payloads, this one has a side and amount but no seat.
    /// </summary>
    public readonly struct BetSliderPreviewChanged { public readonly BettingSide Side; public readonly int Amount; public BetSliderPreviewChanged(BettingSide s, int a) { Side = s; Amount = a; } }
    /// <summary>
    /// CardDrawn and FinalCardLanded carry the Card value with the hand flag and index, which among
    /// the newer card events only DealCardBegin does.
    /// </summary>
    public readonly struct CardDrawn           { public readonly bool IsBanker; public readonly int CardIdx; public readonly Card Card; public CardDrawn(bool b, int i, Card c) { IsBanker = b; CardIdx = i; Card = c; } }
    public readonly struct FinalCardLanded     { public readonly bool IsBanker; public readonly int CardIdx; public readonly Card Card; public FinalCardLanded(bool b, int i, Card c) { IsBanker = b; CardIdx = i; Card = c; } }
    /// <summary>
    /// Delta is a signed int stored unchecked, so the constructor accepts zero and negative values
    /// as given.
    /// </summary>
    public readonly struct PayoutAwarded       { public readonly int Seat; public readonly int Delta; public PayoutAwarded(int s, int d) { Seat = s; Delta = d; } }
    /// <summary>
    /// Reason is not checked for null, and default(ReconnectFailed) has a null Reason, so a
    /// listener that prints it should handle null.
    /// </summary>
    public readonly struct ReconnectFailed     { public readonly string Reason; public ReconnectFailed(string r) => Reason = r; }

    // ---------- Deal queue ----------
    public readonly struct DealQueueBusy       { }
    /// <summary>
    /// Like the empty stage markers, the Busy and Drained pair carries no data and signals by type
    /// alone.
    /// </summary>
    public readonly struct DealQueueDrained    { }
}
