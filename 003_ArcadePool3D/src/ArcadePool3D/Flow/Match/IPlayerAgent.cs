/*
 * Declares the contract for a seated player whose turn can be started.
 */
namespace ArcadePool3D.Flow.Match
{
    public interface IPlayerAgent { int Seat { get; } bool IsLocal { get; } string Label { get; } void BeginTurn(GameContext ctx); }
}
