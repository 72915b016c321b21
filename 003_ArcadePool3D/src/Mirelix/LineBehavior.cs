using System.Collections.Generic;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// A payline: one RayCaster per reel. After the reels stop it holds its win, or null.
    /// </summary>
    public class LineBehavior : MonoBehaviour
    {
        public RayCaster[] rayCasters;

        public WinData win { get; private set; }

        /// <summary>
        /// Reads the symbols under the raycasters and keeps the best paying pay table row they match. Rows
        /// are compared by coins first, then by free spins, so Cherry x3 wins over a Cherry pair row.
        /// </summary>
        internal WinData FindWin(List<PayLine> payTable, long lineBet)
        {
            win = null;
            SlotSymbol[] symbols = new SlotSymbol[rayCasters.Length];
            int[] ids = new int[rayCasters.Length];
            for (int i = 0; i < rayCasters.Length; i++)
            {
                symbols[i] = rayCasters[i].Symbol;
                if (symbols[i] == null) return null;
                ids[i] = symbols[i].IconID;
            }

            PayLine best = null;
            foreach (PayLine pl in payTable)
            {
                if (!pl.IsMatch(ids)) continue;
                if (best == null || pl.pay > best.pay || (pl.pay == best.pay && pl.freeSpins > best.freeSpins)) best = pl;
            }
            if (best != null && (best.pay > 0 || best.freeSpins > 0)) win = new WinData(best, symbols, lineBet);
            return win;
        }
    }
}
