/*
 * Drives a countdown bar and its label from a game session's betting deadline. After Bind, Update
 * is meant to run every frame: it reads the session's deadline and phase, restarts a local
 * countdown on unscaled game time whenever the deadline value changes, and renders a fill ratio, a
 * color and a seconds label. Flash writes a message that Render will not overwrite until its hold
 * time ends. Reset clears the tracked deadline so the next Update starts timing afresh.
 */
using Roulette.Adapters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Roulette.Views
{
    public sealed class RouletteTimerBarController
    {
        private const float DefaultTimerDurationSec = 15f;

        private IGameSession session;
        private GameObject root;
        private Image fill;
        private TMP_Text label;
        private long observedDeadlineMs;
        private float localDurationSec;
        private float localStartUnscaled = -1f;
        private float messageHoldUntil;
        /// <summary>
        /// float.MinValue never equals a rounded remaining time, so the first Update always formats
        /// the label text.
        /// </summary>
        private float lastRenderedRemainingSec = float.MinValue;
        private string cachedRemainingText = "";

        public void Bind(IGameSession session, GameObject root, Image fill, TMP_Text label)
        {
            this.session = session;
            this.root = root;
            this.fill = fill;
            this.label = label;
            observedDeadlineMs = 0;
            localStartUnscaled = -1f;
            lastRenderedRemainingSec = float.MinValue;
            SetVisible(false);
        }

        public void Update()
        {
            if (session == null || fill == null)
                return;

            long deadlineMs = session.TimerDeadlineMs;
            // The bar shows only for a positive deadline during the "betting" phase. Clearing the
            // tracked deadline here means that a later deadline, even one equal to the old one,
            // starts a new countdown.
            bool bettingPhase = deadlineMs > 0 && session.PhaseName == "betting";
            if (!bettingPhase)
            {
                observedDeadlineMs = 0;
                localStartUnscaled = -1f;
                Render(0f, session.PhaseName == "betting" ? L10n.T("timer_place_bets") : "");
                SetVisible(false);
                return;
            }

            // The wall-clock gap to the deadline is sampled once for each new deadline. Elapsed
            // time then comes from Time.unscaledTime, so changes to Time.timeScale do not slow the
            // bar.
            if (deadlineMs != observedDeadlineMs)
            {
                observedDeadlineMs = deadlineMs;
                localStartUnscaled = Time.unscaledTime;
                long nowMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                float remainingSec = Mathf.Max(0f, (deadlineMs - nowMs) / 1000f);
                // A deadline already past or within 0.1 s is replaced by the 15 s default. The 0.1
                // s floor keeps the ratio division away from zero.
                if (remainingSec <= 0.1f && session.PhaseName == "betting")
                    remainingSec = DefaultTimerDurationSec;
                localDurationSec = Mathf.Max(0.1f, remainingSec);
            }

            float localElapsed = localStartUnscaled >= 0f ? Time.unscaledTime - localStartUnscaled : 0f;
            float remainingLocal = Mathf.Max(0f, localDurationSec - localElapsed);
            float ratio = localDurationSec > 0f ? remainingLocal / localDurationSec : 0f;
            // Rounds to tenths, so 4.26 becomes 4.3. Text is rebuilt only when this value changes,
            // which avoids formatting a new string every frame.
            float roundedRemaining = Mathf.Round(remainingLocal * 10f) / 10f;
            if (!Mathf.Approximately(roundedRemaining, lastRenderedRemainingSec))
            {
                lastRenderedRemainingSec = roundedRemaining;
                cachedRemainingText = string.Format("{0:0.0}s", roundedRemaining);
            }
            Render(ratio, cachedRemainingText);
            SetVisible(true);
        }

        public void Flash(string message, float holdSeconds = 1.25f)
        {
            // Render checks this time before writing the label, so later Updates cannot overwrite
            // the flashed message until holdSeconds have passed.
            messageHoldUntil = Time.unscaledTime + holdSeconds;
            if (label != null)
                label.text = message;
            SetVisible(true);
        }

        public void Reset(string message = "")
        {
            observedDeadlineMs = 0;
            localStartUnscaled = -1f;
            lastRenderedRemainingSec = float.MinValue;
            Render(0f, message);
        }

        private void Render(float ratio, string text)
        {
            float clamped = Mathf.Clamp01(ratio);
            if (fill != null)
            {
                fill.fillAmount = clamped;
                fill.color = TimerColor(clamped);
            }
            if (label != null && Time.unscaledTime >= messageHoldUntil)
                label.text = text;
        }

        private void SetVisible(bool visible)
        {
            if (fill != null)
            {
                if (fill.gameObject.activeSelf != visible)
                    fill.gameObject.SetActive(visible);
                if (fill.enabled != visible)
                    fill.enabled = visible;
            }
            if (label != null && label.gameObject.activeSelf != visible)
                label.gameObject.SetActive(visible);
            if (root != null && root.activeSelf != visible)
                root.SetActive(visible);
        }

        /// <summary>
        /// Above 0.45 the color blends from yellow to green, and below it from red to yellow. For
        /// example, 0.725 gives t = 0.5, halfway between yellow and green. At exactly 0.45 both
        /// branches yield pure yellow.
        /// </summary>
        private static Color TimerColor(float ratio)
        {
            if (ratio > 0.45f)
                return Color.Lerp(new Color(1f, 0.82f, 0.18f, 1f), new Color(0.15f, 0.95f, 0.35f, 1f), (ratio - 0.45f) / 0.55f);
            return Color.Lerp(new Color(1f, 0.18f, 0.12f, 1f), new Color(1f, 0.82f, 0.18f, 1f), ratio / 0.45f);
        }
    }
}
