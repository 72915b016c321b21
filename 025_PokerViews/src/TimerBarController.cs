using System;
using Minigame.Shell.Fsm;
using Poker.Adapters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Views
{
    /// <summary>
    /// Шкала обратного отсчёта (только визуальная).
    /// Эта шкала:
    /// - показывает свой timer (`session.MyDecisionStartedAtMs` +
    ///   `MyDecisionDurationMs`);
    /// - показывает countdown для оппонента-человека по
    ///   `RemotePlayerView.DecisionDurationMs`;
    /// - показывает fake NPC countdown 10s (`NpcThinkBegin/End`) — тот же
    ///   визуал что у human, чтобы не было видно разницы
    ///   между NPC и человеком;
    /// - в остальное время — fill=0, скрыта.
    /// Цвет плавно меняется: green → yellow → red по мере убывания.
    /// </summary>
    public sealed class TimerBarController : IDisposable
    {
        private string lastExpiredDecisionId = "";
        private readonly TimerBarOtherHumanCountdownTracker otherHuman =
            new TimerBarOtherHumanCountdownTracker();
        private readonly TimerBarNpcCountdownTracker npc = new TimerBarNpcCountdownTracker();

        private IGameSession session;
        private GameObject timerBarRoot;
        private Image timerFill;
        private TMP_Text timerLabel;
        private long lastObservedStartedAtMs;
        private float localTimerStartUnscaled;
        private float localTimerDurationSec;

        /// Fires once per decision id when the local player's countdown runs out.
        public Action<string> OnSelfTimerExpired { get; set; }

        public void Bind(IGameSession session,
                         GameObject timerBarRoot,
                         Image timerFill,
                         TMP_Text timerLabel)
        {
            this.session = session;
            this.timerBarRoot = timerBarRoot;
            this.timerFill = timerFill;
            this.timerLabel = timerLabel;
            otherHuman.Bind(session);
            npc.Bind(session);
        }

        /// <summary>
        /// Only the NPC tracker holds event subscriptions, so it is the only one disposed.
        /// </summary>
        public void Dispose() { npc.Dispose(); }

        public void Update()
        {
            if (session == null || timerFill == null) return;

            // The local turn also resets the human tracker, so an opponent who acts again after it
            // starts a fresh clock.
            if (TryRenderSelfCountdown()) { otherHuman.Reset(); return; }
            // A negative CurrentActor means nobody is acting; the local seat is excluded because
            // its countdown is handled above.
            if (session.CurrentActor >= 0 && session.CurrentActor != session.MySeatIndex)
            {
                RenderOtherActor();
                return;
            }

            // Не активно — сбрасываем.
            lastObservedStartedAtMs = 0L;
            otherHuman.Reset();
            timerFill.fillAmount = 0f;
            SetVisible(false);
        }

        private bool TryRenderSelfCountdown()
        {
            long startedAt = session.MyDecisionStartedAtMs;
            int durationMs = session.MyDecisionDurationMs;
            string type = session.MyDecisionType ?? "";
            // Any missing decision type, start stamp or duration means the local player is not
            // deciding, which also rules out a divide by zero below.
            if (string.IsNullOrEmpty(type) || startedAt <= 0L || durationMs <= 0) return false;

            // The local clock restarts only when the session reports a new start stamp, so the
            // countdown survives repeated frames of the same decision and resets on the next one.
            if (startedAt != lastObservedStartedAtMs)
            {
                lastObservedStartedAtMs = startedAt;
                // Elapsed time is measured on the local unscaled clock from the moment the start
                // stamp is first seen, so time scale changes do not stretch the bar.
                localTimerStartUnscaled = Time.unscaledTime;
                localTimerDurationSec = durationMs / 1000f;
            }
            float elapsed = Mathf.Max(0f, Time.unscaledTime - localTimerStartUnscaled);
            // Ratio runs from 1 at the start down to 0 at the end and is clamped, so a late frame
            // never yields a negative fill. With a 15000 ms decision, 6 s elapsed gives 1 - 6/15 =
            // 0.6.
            float ratio = 1f - Mathf.Clamp01(elapsed / localTimerDurationSec);
            float remaining = Mathf.Max(0f, localTimerDurationSec - elapsed);
            RenderCountdown(ratio, $"{remaining:F1}s");

            // Once remaining reaches zero the bar stays rendered at zero every frame; only the
            // decision id guard keeps the expiry report from repeating.
            if (remaining <= 0f)
            {
                // Один раз на решение сообщаем, что таймер истёк.
                string did = session.MyDecisionId ?? "";
                // An empty decision id never reports expiry, and the same id never reports twice
                // even if the start stamp changes.
                if (!string.IsNullOrEmpty(did) && did != lastExpiredDecisionId)
                {
                    lastExpiredDecisionId = did;
                    OnSelfTimerExpired?.Invoke(did);
                }
            }
            return true;
        }

        private void RenderOtherActor()
        {
            int actor = session.CurrentActor;

            // Human opponent — whole-bar countdown from `DecisionDurationMs`.
            if (otherHuman.TryCompute(actor,
                out var humanRatio, out _, out var humanLabel))
            {
                RenderCountdown(humanRatio, humanLabel);
                // Forgetting the self stamp while someone else acts forces a fresh local clock
                // when the turn comes back.
                lastObservedStartedAtMs = 0L;
                return;
            }
            // Resetting the human tracker lets it restart its clock if the same seat later becomes
            // a human decision again.
            otherHuman.Reset();

            // NPC think — same visual as humans.
            if (npc.TryCompute(actor,
                out var npcRatio, out _, out var npcLabel))
            {
                RenderCountdown(npcRatio, npcLabel);
                lastObservedStartedAtMs = 0L;
                return;
            }

            // Idle — hide everything.
            lastObservedStartedAtMs = 0L;
            timerFill.fillAmount = 0f;
            SetVisible(false);
        }

        private void RenderCountdown(float ratio, string label)
        {
            timerFill.fillAmount = ratio;
            timerFill.color = ComputeColor(ratio);
            if (timerLabel != null) timerLabel.text = label;
            SetVisible(true);
        }

        /// <summary>
        /// Скрывает ВСЮ шкалу (и Fill, и Label), чтобы не было пустого белого
        /// квадрата, когда отсчёт не идёт.
        /// </summary>
        private void SetVisible(bool visible)
        {
            if (timerFill != null)
            {
                // Each property is written only on change to avoid redundant activation calls
                // every frame.
                if (timerFill.gameObject.activeSelf != visible)
                    timerFill.gameObject.SetActive(visible);
                if (timerFill.enabled != visible)
                    timerFill.enabled = visible;
            }
            if (timerLabel != null && timerLabel.gameObject.activeSelf != visible)
                timerLabel.gameObject.SetActive(visible);

            // Также TimerBar (панель за fill'ом) — прячем и показываем
            // её вместе со шкалой.
            if (timerBarRoot != null && timerBarRoot.activeSelf != visible)
                timerBarRoot.SetActive(visible);
        }

        /// <summary>
        /// Плавный переход цвета по ratio: три якоря + Color.Lerp дают
        /// непрерывный ramp:
        ///   ratio &gt; 0.5 — lerp(yellow, green) по (ratio − 0.5) × 2
        ///   ratio 0..0.5 — lerp(red, yellow) по ratio / 0.5
        /// </summary>
        private static Color ComputeColor(float ratio)
        {
            // At exactly 0.5 the lower branch gives pure yellow, matching the upper branch's
            // start, so the ramp has no jump. For example ratio 0.25 gives u = 0.5, halfway
            // between red and yellow.
            if (ratio > 0.5f)
            {
                float t = (ratio - 0.5f) / 0.5f;
                return Color.Lerp(new Color(0.95f, 0.85f, 0.2f, 0.95f),
                                   new Color(0.4f, 0.85f, 0.3f, 0.95f), t);
            }
            float u = ratio / 0.5f; // 0..1 along the critical → warn span
            return Color.Lerp(new Color(0.95f, 0.3f, 0.2f, 0.95f),
                              new Color(0.95f, 0.85f, 0.2f, 0.95f), u);
        }
    }
}
