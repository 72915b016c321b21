using System;

namespace Mirelix
{
    /// <summary>
    /// One row of the pay table: the icon id wanted on each reel (-1 = any icon), the pay per line bet and
    /// the free spins it gives.
    /// </summary>
    [Serializable]
    public class PayLine
    {
        public int[] line;
        public int pay;
        public int freeSpins;

        /// <summary>
        /// True when every reel shows the wanted icon; extra reels beyond the row never match.
        /// </summary>
        internal bool IsMatch(int[] iconIDs)
        {
            if (line == null || line.Length != iconIDs.Length) return false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] >= 0 && line[i] != iconIDs[i]) return false;
            }
            return true;
        }
    }
}
