using System.Collections.Generic;

namespace Mirelix
{
    /// <summary>
    /// The win of one line: the symbols that made it (wildcard reels left out), their icon ids, the coins
    /// and the free spins.
    /// </summary>
    public class WinData
    {
        public readonly List<SlotSymbol> Symbols = new List<SlotSymbol>();
        public readonly List<int> SymbolsIDs = new List<int>();
        public readonly long Pay;
        public readonly int FreeSpins;

        public WinData(PayLine payLine, SlotSymbol[] symbols, long lineBet)
        {
            Pay = payLine.pay * lineBet;
            FreeSpins = payLine.freeSpins;
            for (int i = 0; i < symbols.Length; i++)
            {
                if (payLine.line[i] < 0) continue;
                Symbols.Add(symbols[i]);
                SymbolsIDs.Add(symbols[i].IconID);
            }
        }
    }
}
