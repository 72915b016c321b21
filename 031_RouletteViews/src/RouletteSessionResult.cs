using Minigame.Shell.Boundary;

namespace Roulette.Views
{
    // Roulette's read-only handoff from Game/Logic to the Result screen.
    // Puts PendingResult's one cast here instead of at every read site.
    public sealed class RouletteSessionResult : SessionResultBase
    {
        public int FinalChips;
        public int RoundsPlayed;
        public string Mode;
        public string PlayerName;

        // Gain = FinalChips - 100, never below 0.
        public override int Gain => System.Math.Max(0, FinalChips - Roulette.Adapters.GameConstants.InitialChips);
        /// <summary>
        /// The comparison is exact and case-sensitive, so any other spelling, such as "PvP", counts
        /// as not PvP.
        /// </summary>
        public override bool IsPvp => Mode == "pvp";
    }
}
