using Poker.Adapters;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// Countdown for an opposing **human** based on the decision duration
    /// carried by that player's `RemotePlayerView.DecisionDurationMs`.
    ///
    /// The local timer starts when a new current actor seat is first
    /// observed and counts down from 1.0 over `durationMs`.
    ///
    /// NPC is handled separately in `TimerBarNpcCountdownTracker`. This class
    /// explicitly REFUSES to arm if `RemotePlayerView.IsNpc == true` so a
    /// real NPC snapshot can never accidentally drive the owner timer bar.
    /// </summary>
    public sealed class TimerBarOtherHumanCountdownTracker
    {
        private IGameSession session;
        private int lastObservedSeat = -1;
        private float localStartUnscaled;
        private float localDurationSec;

        public void Bind(IGameSession session)
        {
            this.session = session;
        }

        public void Reset()
        {
            lastObservedSeat = -1;
        }

        public bool TryCompute(int currentActor, out float ratio, out float remainingSec,
                               out string label)
        {
            ratio = 0f; remainingSec = 0f; label = "";
            if (!TryGetArmedDecision(currentActor, out int durationMs)) return false;

            // The clock restarts only when the acting seat changes, so a new decision by the same
            // seat without an intervening Reset keeps the old clock.
            if (currentActor != lastObservedSeat)
            {
                lastObservedSeat = currentActor;
                localStartUnscaled = Time.unscaledTime;
                // Duration is captured once at arming; later changes to DecisionDurationMs for the
                // same seat are not picked up.
                localDurationSec = durationMs / 1000f;
            }
            float elapsed = Mathf.Max(0f, Time.unscaledTime - localStartUnscaled);
            ratio = 1f - Mathf.Clamp01(elapsed / localDurationSec);
            remainingSec = Mathf.Max(0f, localDurationSec - elapsed);
            label = $"{remainingSec:F1}s";
            return true;
        }

        private bool TryGetArmedDecision(int seat, out int durationMs)
        {
            durationMs = 0;
            if (session?.OtherPlayers == null) return false;
            for (int i = 0; i < session.OtherPlayers.Count; i++)
            {
                var rp = session.OtherPlayers[i];
                // The first entry matching the seat decides the result; later entries with the
                // same seat are never checked.
                if (rp == null || rp.SeatIndex != seat) continue;
                // An NPC seat, a missing decision type or a non-positive duration all refuse to
                // arm, which also keeps the division in TryCompute away from zero.
                if (rp.IsNpc) return false;
                if (string.IsNullOrEmpty(rp.DecisionType)) return false;
                if (rp.DecisionDurationMs <= 0) return false;
                durationMs = rp.DecisionDurationMs;
                return true;
            }
            return false;
        }
    }
}
