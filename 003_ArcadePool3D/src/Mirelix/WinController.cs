using System.Collections.Generic;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// Finds the wins of a stopped spin: each payline against the pay table, and the jackpot when enough
    /// jackpot symbols show anywhere on the reels.
    /// </summary>
    public class WinController : MonoBehaviour
    {
        private readonly List<LineBehavior> winLines = new List<LineBehavior>();

        public long WinCoins { get; private set; }
        public int WinSpins { get; private set; }

        /// <summary>
        /// The lines that won on the last spin, in the order of the slot's children.
        /// </summary>
        public List<LineBehavior> GetWinLines()
        {
            return winLines;
        }

        internal void SearchWin(SlotController slot, long lineBet)
        {
            winLines.Clear();
            WinCoins = 0;
            WinSpins = 0;
            foreach (LineBehavior line in slot.GetComponentsInChildren<LineBehavior>(true))
            {
                WinData win = line.FindWin(slot.payTable, lineBet);
                if (win == null) continue;
                winLines.Add(line);
                WinCoins += win.Pay;
                WinSpins += win.FreeSpins;
            }

            JackPot jackPot = slot.jackPot;
            if (jackPot && CountSymbols(slot, jackPot.iconID) >= jackPot.symbolsCount)
            {
                WinCoins += jackPot.Take();
            }
        }

        private static int CountSymbols(SlotController slot, int iconID)
        {
            int count = 0;
            foreach (SlotGroupBehavior reel in slot.slotGroupsBeh)
            {
                foreach (RayCaster rc in reel.RayCasters)
                {
                    if (rc.Symbol && rc.Symbol.IconID == iconID) count++;
                }
            }
            return count;
        }
    }
}
