/*
 * Pops the chip denomination buttons, the CLEAR button and the OK button into view when a
 * bet-reveal or bet-accepting event arrives, and pops them back out when the session phase changes
 * away from Betting. Event handlers show the buttons, and Update polls the game session each frame
 * to hide them. The two paths share the shown flag, so the group pops in only once per betting
 * window. HideAll clears the flag, which lets the next event show the buttons again. The first
 * frame that has a session always hides everything, so the buttons start hidden whatever their
 * scene state.
 */
using Baccarat.Adapters;
using Baccarat.Logic;
using Baccarat.Views.StateComponents;
using UnityEngine;

namespace Baccarat.Views
{
    /// <summary>
    /// betting button 群 (chip 額面 / CLEAR / OK) の表示を phase に同調させる。
    ///
    /// 駆動経路:
    ///   BetButtonRevealBegin / BetAcceptingBegin : 未表示なら popshow
    ///   Update : 初回に全 hide、BettingOpen 離脱を検出したら hide
    /// </summary>
    public sealed class BettingButtonGroupPresenter : StateComponentBase
    {
        [SerializeField] private BaccaratGame   game;

        [Tooltip("chip 額面ボタン群を一括制御。")]
        [SerializeField] private ChipSelector chipSelector;

        [Tooltip("CLEAR ボタンの ButtonPopFader (任意)。")]
        [SerializeField] private ButtonPopFader clearFader;

        [Tooltip("OK ボタンの ButtonPopFader (任意)。")]
        [SerializeField] private ButtonPopFader okFader;

        // ── lifecycle ────────────────────────────────────────────────────────

        private void Awake()
        {
            // References left empty in the inspector fall back to a scene search. The faders are
            // not searched for, so each stays optional and is skipped when null.
            if (game       == null) game       = Object.FindAnyObjectByType<BaccaratGame>();
            if (chipSelector == null) chipSelector = Object.FindAnyObjectByType<ChipSelector>();
        }

        /// <summary>
        /// Both events go through the same shown guard. Whichever arrives first triggers the
        /// popshow, and the other does nothing until the buttons have been hidden again.
        /// </summary>
        protected override void SubscribeAll()
        {
            Subscribe<BetButtonRevealBegin>(_ =>
            {
                if (!shown)
                {
                    shown = true;
                    ShowAll();
                }
            });
            Subscribe<BetAcceptingBegin>(_ => { if (!shown) { shown = true; ShowAll(); } });
        }

        // ── phase 同期 (Update fallback) ──────────────────────────────────────

        private RoundPhase prevPhase;
        /// <summary>
        /// Set on the first frame that has a non-null session. Until then Update does nothing,
        /// including the initial hide.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Shared between the event handlers and Update. It is true from the popshow until the next
        /// HideAll.
        /// </summary>
        private bool shown;

        private void Update()
        {
            var s = game != null ? game.Session : null;
            if (s == null) return;

            var phase = s.CurrentPhase;
            // The first frame hides everything and records the phase without acting on it. If the
            // phase is already Betting here, the buttons stay hidden until one of the events
            // arrives.
            if (!initialized)
            {
                HideAll();
                shown        = false;
                prevPhase    = phase;
                initialized  = true;
                return;
            }
            // Only phase transitions matter. While the phase stays the same, Update leaves the
            // buttons as they are, so an event-driven show is not undone.
            if (phase == prevPhase) return;

            // BettingOpen 離脱を捕捉して非表示に戻す。
            if (prevPhase == RoundPhase.Betting && phase != RoundPhase.Betting)
            {
                shown = false;
                HideAll();
            }
            // The phase is recorded on every change, not only on leaving Betting. Without this,
            // the same exit from Betting would be detected again on a later frame.
            prevPhase = phase;
        }

        // ── popshow 制御 ─────────────────────────────────────────────────────

        public void ShowAll()
        {
            if (chipSelector != null) chipSelector.ShowAllWithPop();
            if (clearFader   != null) clearFader.PopShow();
            if (okFader      != null) okFader.PopShow();
        }

        public void HideAll()
        {
            // Clearing shown here also covers external callers of HideAll. The next
            // BetButtonRevealBegin or BetAcceptingBegin can then pop the group in again.
            shown = false;
            if (chipSelector != null) chipSelector.HideAllWithPop();
            if (clearFader   != null) clearFader.PopHide();
            if (okFader      != null) okFader.PopHide();
        }
    }
}
