/*
 * Declares two phase enums, one for a round and one for the game, and only GamePhase has
 * NotStarted.
 */
namespace Poker.Logic;

public enum RoundPhase
{
    Waiting,
    Dealing,
    Draw,
    Bet,
    Showdown,
    Intermission,
    Finished
}

public enum GamePhase
{
    NotStarted,
    Waiting,
    Dealing,
    Drawing,
    Betting,
    Showdown,
    Intermission,
    Finished
}
