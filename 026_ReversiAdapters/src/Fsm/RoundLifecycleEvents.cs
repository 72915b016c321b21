/*
 * Round and intermission events. RoundBegin and RoundEnd carry the 1-based game index from
 * ReversiPresentationFsm, and the intermission pairs carry no data.
 */
namespace Reversi.Adapters.Fsm
{
    public readonly struct RoundBegin { public readonly int GameIndex; public RoundBegin(int g) { GameIndex = g; } }
    public readonly struct RoundEnd   { public readonly int GameIndex; public RoundEnd(int g)   { GameIndex = g; } }
    public readonly struct ScoreBoardBegin { }
    public readonly struct ScoreBoardEnd { }
    public readonly struct ContinueChoiceBegin { }
    public readonly struct ContinueChoiceEnd { }
    public readonly struct OpponentSwapBegin { }
    public readonly struct OpponentSwapEnd { }
}
