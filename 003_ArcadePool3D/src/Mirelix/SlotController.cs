using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Mirelix
{
    /// <summary>
    /// The slot engine. A spin takes the bet (or a free spin), draws a stop for each reel from RNG (or takes
    /// the ReelOutcomeOverride), spins and stops the reels, evaluates the lines against the pay table and
    /// pays the win to the player. The states Iddle, PreSpin, Spin, Win / Loose and FreeInputWin follow each
    /// other in that order and raise their enter / exit events.
    /// </summary>
    public class SlotController : MonoBehaviour
    {
        public static SlotController CurrentSlot { get; private set; }

        public SlotControls controls;
        public WinController winController;
        public SlotGroupBehavior[] slotGroupsBeh;
        public SlotIcon[] slotIcons;
        [Tooltip("Pay table rows: icon id per reel (-1 = any), pay per line bet, free spins")]
        public List<PayLine> payTable = new List<PayLine>();
        public JackPot jackPot;
        public SlotMenuController menuController;
        [SerializeField] private RNGType rngType = RNGType.MersenneTwister;
        [Tooltip("Seconds the first reel runs; each next reel runs reelStopDelay longer")]
        [SerializeField] private float mainRotateTime = 1.5f;
        [SerializeField] private float reelStopDelay = 0.3f;
        [Tooltip("Seconds a win is shown before the slot goes back to idle")]
        [SerializeField] private float winShowTime = 2f;
        [SerializeField] private bool logSpins;

        public UnityEvent StartFreeGamesEvent = new UnityEvent();
        public UnityEvent EndFreeGamesEvent = new UnityEvent();

        public event Action StartSpinEvent;
        public event Action SpinReelsBeginEvent;
        public event Action EndSpinEvent;
        public event Action<double> WinCoinsEvent;
        public event Action<int> FreeSpinWinEvent;
        public event Action AnyWinEvent;
        public event Action<bool> EndWinCalcEvent;
        public event Action StartWinShowEvent;
        public event Action<double> CoinsWinShowEvent;
        public event Action<int> FreeSpinsWinShowEvent;
        public event Action LooseEvent;

        /// <summary>
        /// Gets the drawn stops and returns the stops to use instead, or null to keep them.
        /// </summary>
        public Func<int[], int[]> ReelOutcomeOverride { get; set; }
        public bool AvoidShowPreWin { get; set; }
        /// <summary>
        /// While this object is alive (a banner, a mini game), the slot waits before its next state.
        /// </summary>
        public GameObject ActivityObject { get; set; }
        public bool IsFreeSpin { get; private set; }
        public bool IsNudge { get; private set; }
        public bool IsSpinning => currentState != iddleState;

        public State<SlotController> iddleState { get; private set; }
        public State<SlotController> preSpinState { get; private set; }
        public State<SlotController> spinState { get; private set; }
        public State<SlotController> winState { get; private set; }
        public State<SlotController> looseState { get; private set; }
        public State<SlotController> freeInputWinState { get; private set; }

        private State<SlotController> currentState;
        private RNG rng;
        private bool manualStop;
        private bool freeGames;

        private void Awake()
        {
            CurrentSlot = this;
            iddleState = new State<SlotController>("Iddle");
            preSpinState = new State<SlotController>("PreSpin");
            spinState = new State<SlotController>("Spin");
            winState = new State<SlotController>("Win");
            looseState = new State<SlotController>("Loose");
            freeInputWinState = new State<SlotController>("FreeInputWin");
            currentState = iddleState;

            ReelData[] reelsData = new ReelData[slotGroupsBeh.Length];
            for (int i = 0; i < slotGroupsBeh.Length; i++)
            {
                reelsData[i] = new ReelData(slotGroupsBeh[i].symbOrder);
                slotGroupsBeh[i].Init(slotIcons);
            }
            rng = new RNG(rngType, reelsData);
        }

        private void Start()
        {
            controls.Init(GetComponentsInChildren<LineBehavior>(true).Length);
        }

        private void OnDestroy()
        {
            if (CurrentSlot == this) CurrentSlot = null;
            if (controls) controls.OnDestroyAdd();
        }

        private void OnValidate()
        {
            if (controls) controls.OnValidateAdd();
        }

        /// <summary>
        /// Starts a spin from idle: a free spin while any are left, else a paid one. False when the slot
        /// is busy or the coins do not cover the bet.
        /// </summary>
        internal bool Spin()
        {
            if (IsSpinning || ActivityObject) return false;
            bool free = controls.HasFreeSpin;
            if (!controls.ApplySpin(free)) return false;
            if (!free && jackPot) jackPot.Increase(controls.TotalBet);
            StartCoroutine(SpinRoutine(free, -1, 0));
            return true;
        }

        /// <summary>
        /// Stops the running reels at once on their drawn stops.
        /// </summary>
        internal void StopReels()
        {
            manualStop = true;
        }

        /// <summary>
        /// Moves one reel a stop up (its symbols one row up) and evaluates the lines again, without a bet.
        /// </summary>
        public void ReelNudgeUp(int reel)
        {
            Nudge(reel, -1);
        }

        public void ReelNudgeDown(int reel)
        {
            Nudge(reel, 1);
        }

        private void Nudge(int reel, int step)
        {
            if (IsSpinning || ActivityObject || reel < 0 || reel >= slotGroupsBeh.Length) return;
            StartCoroutine(SpinRoutine(false, reel, step));
        }

        private IEnumerator SpinRoutine(bool free, int nudgeReel, int nudgeStep)
        {
            IsFreeSpin = free;
            IsNudge = nudgeReel >= 0;
            SetState(preSpinState);
            if (menuController) menuController.SetControlActivity(false);
            StartSpinEvent?.Invoke();
            SetState(spinState);
            SpinReelsBeginEvent?.Invoke();
            if (IsNudge)
            {
                slotGroupsBeh[nudgeReel].Nudge(nudgeStep);
                yield return null;
            }
            else
            {
                yield return RunReels();
            }
            EndSpinEvent?.Invoke();

            winController.SearchWin(this, controls.LineBet);
            long coins = winController.WinCoins;
            int spins = winController.WinSpins;
            bool win = coins > 0 || spins > 0;
            if (logSpins) Debug.Log("[Slot] " + ShownSymbols() + " -> win " + coins + " coins, " + spins + " free spins");
            if (win)
            {
                if (spins > 0) FreeSpinWinEvent?.Invoke(spins);
                if (coins > 0)
                {
                    WinCoinsEvent?.Invoke(coins);
                    controls.MPlayer.AddCoins(coins);
                    controls.ShowWinCoins(coins);
                }
                if (spins > 0) controls.AddFreeSpins(spins);
                AnyWinEvent?.Invoke();
            }
            EndWinCalcEvent?.Invoke(win);

            if (win)
            {
                SetState(winState);
                StartWinShowEvent?.Invoke();
                if (coins > 0) CoinsWinShowEvent?.Invoke(coins);
                if (spins > 0) FreeSpinsWinShowEvent?.Invoke(spins);
                yield return new WaitForSeconds(winShowTime);
            }
            else
            {
                SetState(looseState);
                LooseEvent?.Invoke();
            }
            while (ActivityObject) yield return null;

            // Free games start once spins are won outside them, and end when the last one has been shown.
            if (!freeGames && controls.HasFreeSpin)
            {
                freeGames = true;
                SetState(freeInputWinState);
                StartFreeGamesEvent.Invoke();
                while (ActivityObject) yield return null;
            }
            else if (freeGames && !controls.HasFreeSpin)
            {
                freeGames = false;
                EndFreeGamesEvent.Invoke();
            }
            IsNudge = false;
            SetState(iddleState);
            controls.SpinEnded();
            // A free or auto spin started by SpinEnded keeps the menu locked.
            if (!IsSpinning && menuController) menuController.SetControlActivity(true);
        }

        private IEnumerator RunReels()
        {
            rng.Update();
            int[] stops = (int[])rng.GetRandSymbols().Clone();
            int[] forced = ReelOutcomeOverride?.Invoke(stops);
            if (forced != null) stops = forced;

            manualStop = false;
            int running = slotGroupsBeh.Length;
            for (int i = 0; i < slotGroupsBeh.Length; i++)
            {
                StartCoroutine(RunReel(slotGroupsBeh[i].SpinTo(stops[i], mainRotateTime + i * reelStopDelay, () => manualStop), () => running--));
            }
            while (running > 0) yield return null;
        }

        private IEnumerator RunReel(IEnumerator reelSpin, Action done)
        {
            yield return reelSpin;
            done();
        }

        /// <summary>
        /// The icons on screen row by row, top first, e.g. "K Q J / Seven Seven Seven / J Cherry Q".
        /// </summary>
        private string ShownSymbols()
        {
            List<string> rows = new List<string>();
            for (int row = 0; row < slotGroupsBeh[0].RayCasters.Length; row++)
            {
                List<string> names = new List<string>();
                foreach (SlotGroupBehavior reel in slotGroupsBeh) names.Add(slotIcons[reel.RayCasters[row].Symbol.IconID].iconSprite.name);
                rows.Add(string.Join(" ", names));
            }
            return string.Join(" / ", rows);
        }

        private void SetState(State<SlotController> next)
        {
            State<SlotController> old = currentState;
            old.Exit(next);
            currentState = next;
            next.Enter(old);
        }
    }
}
