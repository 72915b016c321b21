using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// Player controls of a slot: spin button (manual stop, auto spins), bet, free spin counter and the
    /// hooks that a skin (SlotControlsMNeon) overrides to show them. Lives under the SlotController.
    /// </summary>
    public class SlotControls : MonoBehaviour
    {
        [SerializeField] private SceneButton spinButton;
        [Tooltip("Optional button that starts and stops auto spins")]
        [SerializeField] private SceneButton autoSpinButton;
        [Tooltip("A click on the spin button while the reels run stops them")]
        [SerializeField] private bool useManualStop = true;
        [SerializeField] private long lineBet = 1;
        [SerializeField] private string coinsFormat = "#,0";

        protected TweenLongValue balanceTween;
        protected TweenLongValue winCoinsTween;

        private SlotController slot;
        private readonly List<GameObject> externalBlockers = new List<GameObject>();

        public SceneButton SpinButton => spinButton;
        public bool UseManualStop => useManualStop;
        public string CoinsFormat => coinsFormat;
        public SlotPlayer MPlayer => SlotPlayer.Instance;
        public long LineBet => lineBet;
        public int SelectedLinesCount { get; private set; }
        public long TotalBet => LineBet * SelectedLinesCount;
        public int FreeSpins { get; private set; }
        public bool HasFreeSpin => FreeSpins > 0;
        public bool Auto { get; private set; }
        public int AutoSpinCount { get; private set; }
        public int AutoSpinsCounter { get; private set; }

        /// <summary>
        /// Auto spins done and auto spins asked for, after each auto spin.
        /// </summary>
        public event Action<int, int> ChangeAutoSpinsCounterEvent;

        public virtual bool AutoPlayFreeSpins => true;
        public virtual int DefAutoSpins => 1;
        public virtual int MaxAutoSpins => 1;

        /// <summary>
        /// Spin clicks are ignored while any blocker object is alive.
        /// </summary>
        private bool Blocked
        {
            get
            {
                externalBlockers.RemoveAll(b => !b);
                return externalBlockers.Count > 0;
            }
        }

        private void Awake()
        {
            slot = GetComponentInParent<SlotController>();
            // Subscribed in Awake so this handler runs before those added in Start (ManualStopBehaviorMNeon).
            if (spinButton) spinButton.ClickEvent += SpinClickHandler;
            if (autoSpinButton) autoSpinButton.ClickEvent += AutoSpinClickHandler;
        }

        /// <summary>
        /// Called by SlotController.Start, once the player and the lines exist.
        /// </summary>
        internal void Init(int linesCount)
        {
            SelectedLinesCount = linesCount;
            MPlayer.ChangeCoinsEvent += ChangeBalanceHandler;
            MPlayer.LoadCoinsEvent += LoadBalanceHandler;
            StartAdd();
            RefreshBalance();
            RefreshBetLines();
            RefreshSpins();
            RefreshWinCoins();
        }

        private void OnDestroy()
        {
            if (MPlayer)
            {
                MPlayer.ChangeCoinsEvent -= ChangeBalanceHandler;
                MPlayer.LoadCoinsEvent -= LoadBalanceHandler;
            }
        }

        public void AddExternalBlocker(GameObject blocker)
        {
            if (!externalBlockers.Contains(blocker)) externalBlockers.Add(blocker);
        }

        public void RemoveExternalBlocker(GameObject blocker)
        {
            externalBlockers.Remove(blocker);
        }

        public void AddFreeSpins(int count)
        {
            FreeSpins += count;
            ChangeFreeSpinsHandler(FreeSpins);
        }

        /// <summary>
        /// Takes the bet for a paid spin or one free spin; false when the coins do not cover the bet.
        /// </summary>
        internal bool ApplySpin(bool free)
        {
            if (free)
            {
                FreeSpins--;
                ChangeFreeSpinsHandler(FreeSpins);
            }
            else
            {
                if (MPlayer.Coins < TotalBet) return false;
                MPlayer.AddCoins(-TotalBet);
            }
            RefreshWinCoins();
            return true;
        }

        internal void ShowWinCoins(long coins)
        {
            ChangeWinCoinsHandler(coins);
        }

        /// <summary>
        /// Called by the slot back in idle: plays the next free spin or auto spin, if any.
        /// </summary>
        internal void SpinEnded()
        {
            if (HasFreeSpin && (AutoPlayFreeSpins || Auto))
            {
                slot.Spin();
                return;
            }
            if (!Auto) return;
            if (AutoSpinsCounter >= AutoSpinCount || !slot.Spin())
            {
                Auto = false;
                return;
            }
            AutoSpinsCounter++;
            ChangeAutoSpinsCounterEvent?.Invoke(AutoSpinsCounter, AutoSpinCount);
        }

        private void SpinClickHandler()
        {
            if (Blocked) return;
            if (slot.IsSpinning)
            {
                if (UseManualStop) slot.StopReels();
                return;
            }
            if (!slot.Spin() && MPlayer.Coins < TotalBet && GuiController.Instance)
            {
                GuiController.Instance.ShowMessage("NOT ENOUGH COINS", TotalBet.ToString(CoinsFormat), 3f);
            }
        }

        private void AutoSpinClickHandler()
        {
            if (Auto)
            {
                Auto = false;
                return;
            }
            if (Blocked || slot.IsSpinning) return;
            Auto = true;
            AutoSpinCount = Math.Min(DefAutoSpins, MaxAutoSpins);
            AutoSpinsCounter = 0;
            ChangeAutoSpinsHandler(AutoSpinCount);
            SpinEnded();
        }

        // This method called from SlotController. It is Unity Awake() replacement
        public virtual void StartAdd() { }

        // This method called from SlotController. It is Unity OnDestroy() replacement.
        public virtual void OnDestroyAdd() { }

        // This method called from SlotController OnValidate() replacement.
        public virtual void OnValidateAdd() { }

        protected virtual void RefreshBalance() { }
        protected virtual void RefreshBetLines() { }
        protected virtual void RefreshSpins() { }
        protected virtual void RefreshWinCoins() { }
        protected virtual void ChangeFreeSpinsHandler(int newFreeSpinsCount) { }
        protected virtual void ChangeAutoSpinsHandler(int newAutoSpinsCount) { }
        protected virtual void ChangeTotalBetHandler(long newTotalBet) { }
        protected virtual void ChangeLineBetHandler(long newLineBet) { }
        protected virtual void ChangeSelectedLinesHandler(int newCount, bool burn) { }
        protected virtual void ChangeBalanceHandler(long newBalance) { }
        protected virtual void LoadBalanceHandler(long newBalance) { }
        protected virtual void ChangeWinCoinsHandler(long newCount) { }
    }
}
