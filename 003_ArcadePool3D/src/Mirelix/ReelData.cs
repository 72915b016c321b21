using System.Collections.Generic;

namespace Mirelix
{
    /// <summary>
    /// One reel strip as RNG sees it: the icon ids in strip order.
    /// </summary>
    public class ReelData
    {
        public readonly List<int> symbOrder;

        public ReelData(List<int> symbOrder)
        {
            this.symbOrder = symbOrder;
        }

        /// <summary>
        /// Number of stops on the strip.
        /// </summary>
        public int Length => symbOrder.Count;
    }
}
