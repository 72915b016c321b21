using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// The jackpot: it grows with each paid spin and is won when symbolsCount jackpot icons show on the
    /// reels at once.
    /// </summary>
    public class JackPot : MonoBehaviour
    {
        [Tooltip("Icon id of the jackpot symbol")]
        public int iconID = -1;
        [Tooltip("Jackpot symbols needed on screen to win")]
        public int symbolsCount = 3;
        [SerializeField] private long startAmount = 1000;
        [SerializeField] private JackPotIncType incType = JackPotIncType.Percent;
        [Tooltip("Coins per spin (Const) or percent of the total bet (Percent)")]
        [SerializeField] private float incValue = 10f;

        public double Amount { get; private set; }

        private void Awake()
        {
            Amount = startAmount;
        }

        internal void Increase(long totalBet)
        {
            Amount += incType == JackPotIncType.Const ? incValue : totalBet * incValue / 100.0;
        }

        /// <summary>
        /// Pays out the jackpot and starts it again from startAmount.
        /// </summary>
        internal long Take()
        {
            long won = (long)Amount;
            Amount = startAmount;
            return won;
        }
    }
}
