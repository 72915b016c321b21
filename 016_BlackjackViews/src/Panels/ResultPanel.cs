/*
 * Drives one round-result overlay: each Show method writes a label and a sub-line in one shared
 * color into the overlay texts, then plays the matching feedback through FeedbackGate.
 * ShowShowdown, ShowBust and ShowBlackjackInstant store an unscaled-time deadline in autoHideAt,
 * which Update polls to hide the overlay. ShowResult clears that deadline instead, so the result
 * stays up until Hide or the next Show call. autoHideAt is the only state these methods share.
 */
using Blackjack.Logic;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

namespace Blackjack.Views.Panels
{
    /// <summary>Shows the finished round's WIN / LOSE / PUSH / BLACK JACK overlay + result FX!</summary>
    public sealed class ResultPanel : MonoBehaviour
    {
        [Header("Overlay")]
        [SerializeField] private GameObject roundOverlay;
        [SerializeField] private TMP_Text roundOverlayLabel;
        [SerializeField] private TMP_Text roundOverlayDelta;

        [Header("Feedbacks")]
        [SerializeField] private MMF_Player showdownFeedbacks;
        [SerializeField] private MMF_Player winFeedbacks;
        [SerializeField] private MMF_Player loseFeedbacks;
        [SerializeField] private MMF_Player pushFeedbacks;
        [SerializeField] private MMF_Player bustFeedbacks;
        [SerializeField] private MMF_Player blackjackFeedbacks;
        float autoHideAt;   // 0 = not scheduled (unscaled-time deadline otherwise)

        /// <summary>Immediate hide.</summary>
        public void Hide()
        {
            // Clearing the deadline keeps Update from acting on a schedule left by an earlier
            // timed Show call.
            autoHideAt = 0f;
            if (roundOverlay != null) roundOverlay.SetActive(false);
        }

        /// <summary>SHOWDOWN のオーバーレイを holdSeconds 秒表示する。</summary>
        public void ShowShowdown(float holdSeconds)
        {
            ShowOverlay("SHOWDOWN!", new Color(1f, 0.85f, 0.2f), "");
            Play(showdownFeedbacks);
            ScheduleHide(holdSeconds);
        }

        /// <summary>BUST のオーバーレイを holdSeconds 秒表示する。</summary>
        public void ShowBust(float holdSeconds)
        {
            ShowOverlay("BUST", new Color(1f, 0.4f, 0.4f), "");
            Play(bustFeedbacks);
            ScheduleHide(holdSeconds);
        }

        /// <summary>BLACK JACK の即時オーバーレイを holdSeconds 秒表示する。</summary>
        public void ShowBlackjackInstant(float holdSeconds)
        {
            ShowOverlay("BLACK JACK!", new Color(1f, 0.85f, 0.2f), "");
            Play(blackjackFeedbacks);
            ScheduleHide(holdSeconds);
        }

        /// <summary>
        /// Picks the label, color and feedback from result. An unhandled value still shows the
        /// overlay, with an empty white label, the delta line and no feedback player. Resetting
        /// autoHideAt first cancels any pending hide from an earlier timed overlay.
        /// </summary>
        public void ShowResult(RoundResult result, int delta)
        {
            autoHideAt = 0f;

            string label;
            Color color;
            MMF_Player player;
            switch (result)
            {
                case RoundResult.Win:              label = "WIN";         color = new Color(0.4f, 0.95f, 0.4f); player = winFeedbacks;       break;
                case RoundResult.Lose:             label = "LOSE";        color = new Color(1f, 0.4f, 0.4f);    player = loseFeedbacks;      break;
                case RoundResult.Push:             label = "PUSH";        color = new Color(0.85f, 0.85f, 0.85f); player = pushFeedbacks;     break;
                case RoundResult.SoftBlackjackSwap: label = "BLACK JACK!"; color = new Color(1f, 0.85f, 0.2f); player = blackjackFeedbacks; break;
                default:                           label = ""; color = Color.white;    player = null; break;
            }
            // Example: delta 50 gives "+50 pt", delta -20 gives "-20 pt" because the minus sign
            // comes from the number itself, and 0 gives "(bet returned)".
            string deltaText = delta > 0 ? $"+{delta} pt"
                              : delta < 0 ? $"{delta} pt"
                              : "(bet returned)";
            ShowOverlay(label, color, deltaText);
            Play(player);
        }

        void ShowOverlay(string label, Color color, string sub)
        {
            // Without the overlay object, the label and delta texts are left untouched as well.
            if (roundOverlay == null) return;
            roundOverlay.SetActive(true);
            if (roundOverlayLabel != null) { roundOverlayLabel.text = label; roundOverlayLabel.color = color; }
            if (roundOverlayDelta != null) { roundOverlayDelta.text = sub; roundOverlayDelta.color = color; }
        }

        void ScheduleHide(float seconds)
        {
            // Example: at unscaled time 12.0 with seconds 1.5, the deadline is 13.5. Zero or
            // negative seconds store 0, so the overlay stays until something hides it.
            autoHideAt = seconds > 0f ? Time.unscaledTime + seconds : 0f;
        }

        static void Play(MMF_Player p) => FeedbackGate.Play(p);

        void Update()
        {
            // 演出中はタイムスケールに依存しないよう Time.unscaledTime を使う
            if (autoHideAt > 0f && Time.unscaledTime >= autoHideAt)
            {
                autoHideAt = 0f;
                if (roundOverlay != null) roundOverlay.SetActive(false);
            }
        }
    }
}
