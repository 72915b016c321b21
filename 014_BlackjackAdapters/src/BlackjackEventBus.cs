using Minigame.Shell.Fsm;
using Blackjack.Logic;

namespace Blackjack.Adapters
{
    /// <summary>
    /// Event bus for Blackjack rounds. Lets the FSM publish Begin/End pairs
    /// while the presenter subscribes without the FSM hard-coding visual cues.
    /// </summary>
    public sealed class BlackjackEventBus : EventBus
    {
    }

    // ---- Round lifecycle -----------------------------------------------------

    /// <summary>Fires at the start of every round (initial deal or rehit).</summary>
    public readonly struct RoundBegin
    {
        /// <summary>
        /// Zero marks the initial deal; any higher value counts rehit rounds, so listeners can tell
        /// a first deal from a repeat without tracking state themselves.
        /// </summary>
        public readonly int RoundIndex;  // 0 = initial; N = Nth rehit round
        public RoundBegin(int roundIndex) { RoundIndex = roundIndex; }
    }

    /// <summary>Published when a <see cref="RoundPhase"/> is entered, paired
    /// with a <see cref="PhaseExit"/> when it is left.</summary>
    public readonly struct PhaseEnter
    {
        /// <summary>
        /// Subscribers should expect each enter to be followed by a matching PhaseExit for the same
        /// phase before the next PhaseEnter.
        /// </summary>
        public readonly RoundPhase Phase;
        public PhaseEnter(RoundPhase phase) { Phase = phase; }
    }

    /// <summary>Mirror of <see cref="PhaseEnter"/> with the phase being
    /// vacated.</summary>
    public readonly struct PhaseExit
    {
        /// <summary>
        /// Carries the phase being left, not the one being entered, so a listener can close
        /// whatever it opened on the matching PhaseEnter.
        /// </summary>
        public readonly RoundPhase Phase;
        public PhaseExit(RoundPhase phase) { Phase = phase; }
    }

    // ---- Betting -------------------------------------------------------------

    /// <summary>Bet buttons begin to appear.</summary>
    public readonly struct BetButtonsRevealBegin { }

    /// <summary>Bet buttons fully shown.</summary>
    public readonly struct BetButtonsRevealEnd { }

    /// <summary>A chip add begins.</summary>
    public readonly struct BetChipAddBegin
    {
        /// <summary>
        /// Publishers should send the same amount here and in the matching BetChipAddEnd so a
        /// listener can pair the two.
        /// </summary>
        public readonly int Amount;
        public BetChipAddBegin(int amount) { Amount = amount; }
    }

    /// <summary>A chip add has finished.</summary>
    public readonly struct BetChipAddEnd
    {
        public readonly int Amount;
        public BetChipAddEnd(int amount) { Amount = amount; }
    }

    /// <summary>Bet lock begins.</summary>
    public readonly struct BetLockBegin
    {
        /// <summary>
        /// Tells a listener whether the player locked the bet or it was locked without player
        /// input, so both cases can share one cue path.
        /// </summary>
        public readonly bool Manual;
        public BetLockBegin(bool manual) { Manual = manual; }
    }

    /// <summary>Bet lock finished.</summary>
    public readonly struct BetLockEnd { }

    // ---- Round intro ---------------------------------------------------------

    /// <summary>Round intro begins; <c>DurationSec</c> is its length in seconds.</summary>
    public readonly struct RoundStartIntroBegin
    {
        /// <summary>
        /// Given in seconds as a float; a presenter can size its intro animation to this instead of
        /// using a fixed length.
        /// </summary>
        public readonly float DurationSec;
        public RoundStartIntroBegin(float durationSec) { DurationSec = durationSec; }
    }

    /// <summary>Round intro finished.</summary>
    public readonly struct RoundStartIntroEnd { }

    // ---- Card reveal ---------------------------------------------------------

    /// <summary>Initial deal begins.</summary>
    public readonly struct InitialDealBegin { }

    /// <summary>Initial deal finished; action buttons may appear.</summary>
    public readonly struct InitialDealEnd { }

    /// <summary>Card reveal begins.</summary>
    public readonly struct CardRevealBegin
    {
        /// <summary>
        /// Player and hand indexes together pick out one hand, since a split player owns more than
        /// one hand.
        /// </summary>
        public readonly int PlayerIdx;
        public readonly int HandIdx;
        public CardRevealBegin(int playerIdx, int handIdx) { PlayerIdx = playerIdx; HandIdx = handIdx; }
    }

    /// <summary>Card reveal finished.</summary>
    public readonly struct CardRevealEnd
    {
        public readonly int PlayerIdx;
        public readonly int HandIdx;
        public CardRevealEnd(int playerIdx, int handIdx) { PlayerIdx = playerIdx; HandIdx = handIdx; }
    }

    /// <summary>Action buttons begin to appear.</summary>
    public readonly struct ActionButtonsRevealBegin { }

    /// <summary>Action buttons fully shown.</summary>
    public readonly struct ActionButtonsRevealEnd { }

    // ---- Insurance -----------------------------------------------------------

    /// <summary>Insurance prompt opens.</summary>
    public readonly struct InsurancePromptBegin { }

    /// <summary>Insurance prompt closed; <c>Accepted</c> tells whether it was taken.</summary>
    public readonly struct InsurancePromptEnd
    {
        /// <summary>
        /// Only the closing event carries the choice; a listener that needs the outcome must wait
        /// for this end event.
        /// </summary>
        public readonly bool Accepted;
        public InsurancePromptEnd(bool accepted) { Accepted = accepted; }
    }

    // ---- Split ---------------------------------------------------------------

    /// <summary>Split prompt opens.</summary>
    public readonly struct SplitPromptBegin { }

    /// <summary>Split prompt closed; <c>Accepted</c> tells whether it was taken.</summary>
    public readonly struct SplitPromptEnd
    {
        public readonly bool Accepted;
        public SplitPromptEnd(bool accepted) { Accepted = accepted; }
    }

    /// <summary>Split deal begins for a player.</summary>
    public readonly struct SplitDealBegin
    {
        /// <summary>
        /// Names only the player; the hands created by the split are reported by later events that
        /// carry a hand index.
        /// </summary>
        public readonly int PlayerIdx;
        public SplitDealBegin(int playerIdx) { PlayerIdx = playerIdx; }
    }

    /// <summary>Split deal finished.</summary>
    public readonly struct SplitDealEnd { }

    // ---- Player badges -------------------------------------------------------

    /// <summary>State badge for a player hand begins showing.</summary>
    public readonly struct PlayerBadgeBegin
    {
        public readonly int HandIdx;
        /// <summary>
        /// The badge travels as free text, so publisher and presenter have to agree on the strings
        /// used.
        /// </summary>
        public readonly string Badge;
        public PlayerBadgeBegin(int handIdx, string badge) { HandIdx = handIdx; Badge = badge; }
    }

    /// <summary>Badge fully visible.</summary>
    public readonly struct PlayerBadgeEnd
    {
        public readonly int HandIdx;
        public readonly string Badge;
        public PlayerBadgeEnd(int handIdx, string badge) { HandIdx = handIdx; Badge = badge; }
    }

    /// <summary>Advance to another hand begins.
    /// <para><c>NewHandIdx</c> is the hand being advanced to.</para></summary>
    public readonly struct HandAdvanceBegin
    {
        /// <summary>
        /// Carries the destination hand rather than the one being left, on both begin and end of
        /// the advance.
        /// </summary>
        public readonly int NewHandIdx;
        public HandAdvanceBegin(int newHandIdx) { NewHandIdx = newHandIdx; }
    }

    /// <summary>Hand advance complete.</summary>
    public readonly struct HandAdvanceEnd
    {
        public readonly int NewHandIdx;
        public HandAdvanceEnd(int newHandIdx) { NewHandIdx = newHandIdx; }
    }

    /// <summary>This player's actions are done and other players are acting.</summary>
    public readonly struct WaitOthersBegin { }

    /// <summary>Natural blackjack badge begins showing above the hand.</summary>
    public readonly struct NaturalBJBadgeBegin
    {
        /// <summary>
        /// Kept apart from PlayerBadgeBegin so a natural blackjack can get its own cue without
        /// matching on a badge string.
        /// </summary>
        public readonly int HandIdx;
        public NaturalBJBadgeBegin(int handIdx) { HandIdx = handIdx; }
    }

    /// <summary>Natural blackjack badge fully shown.</summary>
    public readonly struct NaturalBJBadgeEnd
    {
        public readonly int HandIdx;
        public NaturalBJBadgeEnd(int handIdx) { HandIdx = handIdx; }
    }

    // ---- Dealer hand ---------------------------------------------------------

    /// <summary>Dealer hole card flip begins.</summary>
    public readonly struct HoleRevealBegin { }

    /// <summary>Dealer hole card flipped.</summary>
    public readonly struct HoleRevealEnd { }

    /// <summary>Dealer draw of one card begins.</summary>
    public readonly struct DealerDrawBegin
    {
        /// <summary>
        /// FaceUp separates a hidden hole card from a shown card; IsInitialDeal separates opening
        /// cards from draws made later in the round.
        /// </summary>
        public readonly bool FaceUp;
        public readonly bool IsInitialDeal;
        public DealerDrawBegin(bool faceUp, bool isInitialDeal) { FaceUp = faceUp; IsInitialDeal = isInitialDeal; }
    }

    /// <summary>Dealer card settled.</summary>
    public readonly struct DealerDrawEnd
    {
        public readonly bool FaceUp;
        public readonly bool IsInitialDeal;
        public DealerDrawEnd(bool faceUp, bool isInitialDeal) { FaceUp = faceUp; IsInitialDeal = isInitialDeal; }
    }

    /// <summary>Dealer badge begins showing.</summary>
    public readonly struct DealerBadgeBegin
    {
        public readonly string Badge;
        public DealerBadgeBegin(string badge) { Badge = badge; }
    }

    /// <summary>
    /// Closes the DealerBadgeBegin with the same badge text, mirroring the player badge pair.
    /// </summary>
    public readonly struct DealerBadgeEnd
    {
        public readonly string Badge;
        public DealerBadgeEnd(string badge) { Badge = badge; }
    }

    /// <summary>Per-hand results begin showing.</summary>
    public readonly struct ResolveDisplayBegin { }

    /// <summary>Per-hand results shown.</summary>
    public readonly struct ResolveDisplayEnd { }

    // ---- Chips and sweep -----------------------------------------------------

    /// <summary>Bet chips begin moving by result.</summary>
    public readonly struct ChipAnimationBegin { }

    /// <summary>Bet chip move finished.</summary>
    public readonly struct ChipAnimationEnd { }

    /// <summary>Cards begin to be swept off the table.</summary>
    public readonly struct CardSweepBegin { }

    /// <summary>Card sweep finished.</summary>
    public readonly struct CardSweepEnd { }
}
