using System;
using Minigame.Shell.Fsm;
using Poker.Adapters;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// Fake NPC countdown for the game-wide timer bar.
    ///
    /// A human wants to see a NPC "thinking" the same way they see a human
    /// thinking (a visible countdown bar) so the NPC doesn't read as a
    /// frozen UI. We simulate the same shape as a real human — a full
    /// 10-second countdown kicked off by `NpcThinkBegin`, ending at
    /// `NpcThinkEnd`.
    ///
    /// Caller (the view) passes `session.CurrentActor`; this tracker only
    /// knows about the raw begin/end hint flow.
    /// </summary>
    public sealed class TimerBarNpcCountdownTracker : IDisposable
    {
        private const float FAKE_NPC_DURATION_SEC = 10f;

        private int  npcThinkSeat = -1;
        private float npcThinkStartUnscaled;
        private IDisposable beginSub;
        private IDisposable endSub;

        public void Bind(IGameSession session)
        {
            // Rebinding drops any earlier subscriptions so events are never handled twice.
            beginSub?.Dispose();
            endSub?.Dispose();
            if (session?.EventBus != null)
            {
                // The cast assumes the session's bus is the concrete EventBus; any other
                // implementation throws here.
                beginSub = ((EventBus)session.EventBus).Subscribe<NpcThinkBegin>(OnBegin);
                endSub = ((EventBus)session.EventBus).Subscribe<NpcThinkEnd>(OnEnd);
            }
        }

        public void Dispose()
        {
            beginSub?.Dispose();
            endSub?.Dispose();
            beginSub = null;
            endSub = null;
        }

        private void OnBegin(NpcThinkBegin ev)
        {
            npcThinkSeat = ev.Seat;
            // A new begin replaces any NPC already thinking, restarting the ten second clock.
            npcThinkStartUnscaled = Time.unscaledTime;
        }

        private void OnEnd(NpcThinkEnd ev)
        {
            // An end for a different seat is ignored so a stale end cannot cancel the current
            // NPC's countdown.
            if (npcThinkSeat == ev.Seat) npcThinkSeat = -1;
        }

        /// <summary>
        /// Returns true and fills the out values only when the thinking NPC
        /// seat is the same as `currentActor`.
        /// </summary>
        public bool TryCompute(int currentActor, out float ratio, out float remainingSec,
                               out string label)
        {
            ratio = 0f; remainingSec = 0f; label = "";
            // A seat of -1 means no NPC is thinking; the seat must also match the current actor so
            // a stale begin never shows on another player's turn.
            if (npcThinkSeat < 0) return false;
            if (npcThinkSeat != currentActor) return false;

            float elapsed = Mathf.Max(0f, Time.unscaledTime - npcThinkStartUnscaled);
            // The fake countdown is fixed at ten seconds regardless of how long the NPC actually
            // takes; it holds at zero if the end event is late. After 4 s the ratio is 0.6 and the
            // label reads 6.0s.
            ratio = 1f - Mathf.Clamp01(elapsed / FAKE_NPC_DURATION_SEC);
            remainingSec = Mathf.Max(0f, FAKE_NPC_DURATION_SEC - elapsed);
            label = $"{remainingSec:F1}s";
            return true;
        }
    }
}
