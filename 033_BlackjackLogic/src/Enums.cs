namespace Blackjack.Logic
{
    /// <summary>
    /// Numeric values 0–3 are the wire values of CardSchema.suit.
    /// </summary>
    public enum Suit
    {
        Spade,
        Heart,
        Diamond,
        Clover
    }

    /// <summary>
    /// Numeric values 1–13 are the wire values of CardSchema.rank (Ace = 1, King = 13).
    /// </summary>
    public enum Rank
    {
        Ace = 1,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Jack,
        Queen,
        King
    }

    /// <summary>
    /// Round flow phases. The server's coarse phases are aliases of the presentation phases that
    /// the FSM selects its outer states by, so "playing" (Playing) enters PlayerTurn.
    /// </summary>
    public enum RoundPhase
    {
        Waiting,
        WaitingForPlayers = Waiting,
        Betting,
        WaitingForBetLock = Betting,
        PlayerTurn,
        Playing = PlayerTurn,
        /// <summary>The round is under way once the server is in "playing".</summary>
        RoundStart = PlayerTurn,
        InitialDeal,
        SplitDeal,
        DealerStandAndRevealHole,
        DealerTurn,
        Dealer = DealerTurn,
        ResolveDisplay,
        ChipAnimation,
        PostRoundIntervals,
        Intermission = PostRoundIntervals,
        Closed,
        Idle = Closed
    }

    /// <summary>
    /// Session-level phase mirrored from the server's phase string. Init (0) is the value before
    /// the first state, and the other names of a phase are aliases of it.
    /// </summary>
    public enum GamePhase
    {
        Init,
        Waiting,
        WaitingPlayers = Waiting,
        Betting,
        Dealing,
        Playing,
        PlayerTurn = Playing,
        Player = Playing,
        Dealer,
        DealerTurn = Dealer,
        Intermission,
        RoundSettlement = Intermission,
        Settlement = Intermission,
        Payout = Intermission,
        RoundPrepare,
        Closed
    }

    /// <summary>
    /// Values are the wire values of PlayerSchema.roundResult; zero means no result yet.
    /// </summary>
    public enum RoundResult
    {
        None = 0,
        Pending = None,
        Win = 1,
        Lose = 2,
        Push = 3,
        /// <summary>Natural blackjack.</summary>
        SoftBlackjackSwap = 4,
        SplitWin = 5
    }
}
