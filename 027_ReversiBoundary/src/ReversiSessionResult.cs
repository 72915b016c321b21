/*
 * Holds one reversi session's outcome as read-only values set once in the constructor.
 * ResultReporter copies these values into the result payload.
 */
using Minigame.Shell.Boundary;

namespace Reversi.Boundary
{
    public sealed class ReversiSessionResult : SessionResultBase
    {
        public string Result { get; }
        public string MyColor { get; }
        public int BlackCount { get; }
        public int WhiteCount { get; }
        public int GamesWon { get; }
        public int Chips { get; }
        public int GamesPlayed { get; }
        /// <summary>
        /// Gain, from the shared base type, reports the chip count.
        /// </summary>
        public override int Gain => Chips;

        public ReversiSessionResult(
            string result,
            string myColor,
            int blackCount,
            int whiteCount,
            int gamesWon,
            int chips,
            int gamesPlayed)
        {
            // A null or empty result falls back to "draw" and a null or empty colour falls back to
            // "black", so the reported payload always carries a value for both.
            Result = string.IsNullOrEmpty(result) ? "draw" : result;
            MyColor = string.IsNullOrEmpty(myColor) ? "black" : myColor;
            BlackCount = blackCount;
            WhiteCount = whiteCount;
            GamesWon = gamesWon;
            Chips = chips;
            GamesPlayed = gamesPlayed;
        }
    }
}
