namespace Minigame.Shell.Boundary
{
    /// <summary>
    /// In-game result holder. Holds the in-game result passed from game logic to the
    /// post layer via PendingResult.
    /// </summary>
    public abstract class SessionResultBase
    {
        /// <summary>Calculated by game logic.</summary>
        public abstract int Gain { get; }

        /// <summary>
        /// true なら PVP 型、false なら SOLO 型の結果。
        /// </summary>
        public virtual bool IsPvp => false;
    }
}
