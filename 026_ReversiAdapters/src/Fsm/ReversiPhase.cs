/*
 * Names the six phases that outer graph nodes are tagged with.
 */
namespace Reversi.Adapters.Fsm
{
    public enum ReversiPhase
    {
        Waiting,
        Setup,
        Playing,
        Showdown,
        Intermission,
        Closed,
    }
}
