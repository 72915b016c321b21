/*
 * Declares the enums shared by the baccarat logic: card suit and rank, game and round phases, the
 * side a bet is placed on, the round's winner, and a bet's outcome.
 */
namespace Baccarat.Logic
{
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
        /// <summary>
        /// Starting at 1 makes each rank's number equal its pip count, so Two is 2 and Ten is 10,
        /// with Jack 11, Queen 12 and King 13.
        /// </summary>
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

    public enum GamePhase
    {
        NotStarted,
        Waiting,
        Betting,
        Dealing,
        Showdown,
        Intermission,
        Finished
    }

    public enum RoundPhase
    {
        Waiting,
        Betting,
        Dealing,
        Showdown,
        Intermission,
        Finished
    }

    /// <summary>ベット対象（"player" / "banker" / "tie" と対応）。</summary>
    public enum BettingSide
    {
        /// <summary>
        /// With no explicit values, Player is 0, so default(BettingSide) reads as Player.
        /// </summary>
        Player,
        Banker,
        Tie
    }

    /// <summary>決着後の勝者。</summary>
    public enum WinningSide
    {
        /// <summary>
        /// None and Pending are 0, so a default-initialized WinningSide or RoundResult reads as
        /// undecided.
        /// </summary>
        None = 0,
        Player = 1,
        Banker = 2,
        Tie = 3
    }

    /// <summary>当該局の掛金の結果。</summary>
    public enum RoundResult
    {
        Pending = 0,
        Win = 1,
        Lose = 2,
        /// <summary>引き分け。</summary>
        Draw = 3
    }
}
