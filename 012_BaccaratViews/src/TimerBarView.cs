/*
 * Each frame, this shows the bar only while the session's betting is open. It sets the fill to the
 * share of bettingDurationSec that remains before TimerDeadlineMs.
 */
using UnityEngine;
using UnityEngine.UI;
using Baccarat.Adapters;

namespace Baccarat.Views
{
    public sealed class TimerBarView : MonoBehaviour
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private Image fill;
        [SerializeField] private CanvasGroup group;
        [Tooltip("server BETTING_DURATION_MS と一致 (15s)。fill 正規化用。")]
        [SerializeField] private float bettingDurationSec = 15f;

        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
        }

        private void Update()
        {
            var s = game != null ? game.Session : null;
            bool open = s != null && s.IsBettingOpen;
            if (group != null) group.alpha = open ? 1f : 0f;
            if (!open || fill == null) return;

            long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // For example, a deadline 6000 ms ahead gives 6 s and a fill of 6/15 = 0.4; once the
            // deadline has passed, the value clamps to 0.
            float remainSec = Mathf.Max(0f, (s.TimerDeadlineMs - now) / 1000f);
            // Max(0.01) keeps a zero duration from dividing by zero.
            fill.fillAmount = Mathf.Clamp01(remainSec / Mathf.Max(0.01f, bettingDurationSec));
        }
    }
}
