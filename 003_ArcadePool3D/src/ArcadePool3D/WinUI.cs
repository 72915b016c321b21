using Billiards.Shell;
using FenmeLia.Shared.Views;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ArcadePool3D
{
    /// <summary>
    /// Match-end panel. The player picks rematch or finish before the countdown ends, and only the
    /// first choice counts.
    /// </summary>
    public class WinUI : MonoBehaviour
    {
        public TMP_Text m_Winner;

        [Header("Rematch Choice")]
        [SerializeField] private TMP_Text streakText;    // win streak, shown on a win with 2 or more wins
        [SerializeField] private TMP_Text countdownText; // remaining seconds
        [SerializeField] private Button rematchButton;   // rematch
        [SerializeField] private Button finishButton;    // finish
        [Header("MMF (表示演出)")]
        [Tooltip("チョイス表示時に再生 (勝ち)。FeedbackGate 経由 = Web Lite では発火しない。")]
        [SerializeField] private MMF_Player winFeedback;
        [Tooltip("チョイス表示時に再生 (負け)。")]
        [SerializeField] private MMF_Player loseFeedback;

        [Tooltip("再戦チョイスの制限秒数。タイムアウトで終了 (Result 精算)。")]
        [SerializeField] private float chooseSeconds = 10f;

        public static WinUI m_Current;
        private float deadline;
        private bool decided;
        private bool localWon = true;
        private string winnerLabelForResult;
        private CanvasGroup group;
        private bool shown;
        // Start is called before the first frame update
        void Awake()
        {
            m_Current = this;
            // The search includes inactive children.
            group = GetComponentInChildren<CanvasGroup>(true);
            // Hidden at Awake so nothing shows before SetOutcome.
            SetVisible(false);
        }

        void Start()
        {
            if (rematchButton != null) rematchButton.onClick.AddListener(Rematch);
            if (finishButton != null) finishButton.onClick.AddListener(Finish);
        }

        void Update()
        {
            if (!shown || decided) return;
            // Unscaled time keeps the countdown running when timeScale is 0.
            float left = deadline - Time.unscaledTime;
            // Seconds round up and never go below 0. For example, 9.2 s left shows 10.
            if (countdownText != null) countdownText.text = Mathf.CeilToInt(Mathf.Max(0f, left)).ToString();
            // Finish sets decided, so a timeout triggers it only once.
            if (left <= 0f) Finish(); // timeout finishes the match
        }

        /// <summary>
        /// Shows the rematch / finish choice for the given outcome and starts the countdown.
        /// </summary>
        public void SetOutcome(bool won, string winnerLabel)
        {
            localWon = won;
            // Reset so that showing the panel again accepts a new choice.
            decided = false;
            winnerLabelForResult = winnerLabel;
            if (m_Winner != null) m_Winner.text = L10n.T(won ? "win_label" : "lose_label");

            // Win streak text only on a win with 2 or more consecutive wins
            int streak = BilliardsWinStreak.Wins;
            if (streakText != null)
            {
                bool showing = won && streak >= 2;
                streakText.gameObject.SetActive(showing);
                if (showing) streakText.text = string.Format(L10n.T("win_streak"), streak);
            }

            deadline = Time.unscaledTime + chooseSeconds;

            SetVisible(true);
            FeedbackGate.Play(won ? winFeedback : loseFeedback);
        }

        private void SetVisible(bool visible)
        {
            shown = visible;
            if (group == null) return; // without a CanvasGroup nothing is hidden or shown
            group.alpha = visible ? 1f : 0f;
            group.interactable = visible;
            group.blocksRaycasts = visible;
        }

        public void Rematch()
        {
            if (decided) return;
            decided = true;
            SetVisible(false);

            var prev = PendingResult.Session;
            // Only CreateRoom rebuilds the session around its room code. Other modes pass the
            // previous session on unchanged, including null.
            if (prev != null && prev.Mode == LaunchMode.CreateRoom)
            {
                // Private room: reuse the same room code, or AUTO if there is none.
                string code = !string.IsNullOrEmpty(prev.RoomCode) ? prev.RoomCode : "AUTO";
                PendingSession.Set(new LauncherSession(prev.PlayerName, LaunchMode.CreateRoom, code, prev.ServerEndpoint, prev.LauncherCurrentPoint));
            }
            else
            {
                // Other modes: start again with the same session.
                PendingSession.Set(prev);
            }
            SceneRouter.Load("Game");
        }

        public void Finish()
        {
            if (decided) return;
            decided = true;
            SetVisible(false);
            // Falls back to a generic you/opponent label when no winner label was given.
            string label = !string.IsNullOrEmpty(winnerLabelForResult) ? winnerLabelForResult : L10n.T(localWon ? "you" : "opponent");
            MatchOutcomeNotifier.Raise(localWon, label);
        }
    }
}
