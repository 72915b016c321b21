using System;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// The player's coins and level progress. One instance lives across scene loads; a later one
    /// destroys itself.
    /// </summary>
    public class SlotPlayer : MonoBehaviour
    {
        public static SlotPlayer Instance { get; private set; }

        [Tooltip("Coins the player starts with")]
        [SerializeField] private long defCoinsCount = 100;

        public long Coins { get; private set; }
        public int LevelProgress { get; private set; }

        /// <summary>
        /// Coins changed by a bet or a win (new balance).
        /// </summary>
        public event Action<long> ChangeCoinsEvent;
        /// <summary>
        /// Coins replaced as a whole, e.g. by the launcher stake (new balance).
        /// </summary>
        public event Action<long> LoadCoinsEvent;

        private void Awake()
        {
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            Coins = defCoinsCount;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// A negative count takes coins, as a bet does.
        /// </summary>
        public void AddCoins(long count)
        {
            Coins += count;
            ChangeCoinsEvent?.Invoke(Coins);
        }

        public void SetCoinsCount(long count)
        {
            Coins = count;
            LoadCoinsEvent?.Invoke(Coins);
        }

        public void AddLevelProgress(int progress)
        {
            LevelProgress += progress;
        }
    }
}
