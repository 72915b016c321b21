/*
 * Keeps a set of optional TMP labels in step with the player's launcher data. After base Awake it
 * subscribes to its own connection and balance events and shows placeholders. Base Update raises
 * the connection event, which fetches everything on connect or restores placeholders on
 * disconnect. This Update then polls FetchFullData at a fixed unscaled interval while connected.
 * FetchFullData caches every field from one GetPoints reply, rewrites each label, and raises the
 * balance and totals events. Other balance updates, such as RefreshBalance, repaint only the
 * balance label.
 */
using UnityEngine;
using TMPro;

namespace PointSDK
{
    /// <summary>
    /// Displays the user's point balance and related stats (earned, spent, win streak, rank).
    /// Auto-refreshes at configurable intervals when connected.
    /// </summary>
    public class PointViewer : PointSDKBase
    {
        [Header("UI Elements")]
        [Tooltip("ポイント残高を表示する TMP_Text (例: '1,500 pt')")]
        [SerializeField] private TMP_Text balanceText;

        [Tooltip("獲得合計を表示する TMP_Text (例: 'Earned: 3,000') — 任意")]
        [SerializeField] private TMP_Text earnedTotalText;

        [Tooltip("使用合計を表示する TMP_Text (例: 'Spent: 1,500') — 任意")]
        [SerializeField] private TMP_Text spentTotalText;

        [Tooltip("連勝数を表示する TMP_Text (例: '5 Win Streak') — 任意")]
        [SerializeField] private TMP_Text winStreakText;

        [Tooltip("ランクティアを表示する TMP_Text (例: 'Rank: S') — 任意")]
        [SerializeField] private TMP_Text rankText;

        [Tooltip("ランクポイントを表示する TMP_Text (例: '2,350 RP') — 任意")]
        [SerializeField] private TMP_Text rankPointsText;

        [Header("Display Format")]
        [Tooltip("{0} にポイント数が入る。例: '{0} pt', '{0} 点', '{0} P'")]
        [SerializeField] private string balanceFormat = "{0} pt";

        [Tooltip("{0} に獲得合計が入る。例: 'Earned: {0}', '獲得: {0}'")]
        [SerializeField] private string earnedFormat = "Earned: {0}";

        [Tooltip("{0} に使用合計が入る。例: 'Spent: {0}', '使用: {0}'")]
        [SerializeField] private string spentFormat = "Spent: {0}";

        [Tooltip("{0} に連勝数が入る。0 の場合は非表示")]
        [SerializeField] private string winStreakFormat = "{0} Win Streak";

        [Tooltip("{0} にランクティア名が入る。例: 'Rank: {0}'")]
        [SerializeField] private string rankFormat = "Rank: {0}";

        [Tooltip("{0} にランクポイント数が入る。例: '{0} RP'")]
        [SerializeField] private string rankPointsFormat = "{0} RP";

        [Tooltip("ランチャー未接続時に表示するテキスト")]
        [SerializeField] private string offlineText = "---";

        [Header("Auto Polling")]
        [Tooltip("ランチャーから残高を再取得する間隔 (秒)。0 で無効化。\n" +
                 "表示遅延 vs 通信回数のトレードオフ。0.5 推奨。")]
        [SerializeField, Min(0f)] private float autoRefreshInterval = 0.5f;

        /// <summary>
        /// Seconds accumulated toward the next poll. It grows only while connected and is not reset
        /// on disconnect, so a partial count carries over to the next connection.
        /// </summary>
        private float refreshTimer;

        /// <summary>Last known total earned points (through this PipeClient).</summary>
        public long LastKnownTotalEarned { get; private set; } = -1;

        /// <summary>Last known total spent points.</summary>
        public long LastKnownTotalSpent { get; private set; } = -1;

        /// <summary>Last known win streak.</summary>
        public int LastKnownWinStreak { get; private set; }

        /// <summary>Last known total wins.</summary>
        public int LastKnownTotalWins { get; private set; }

        /// <summary>Last known total losses.</summary>
        public int LastKnownTotalLosses { get; private set; }

        /// <summary>Last known rank tier.</summary>
        public string LastKnownRankTier { get; private set; } = "";

        /// <summary>Last known rank points.</summary>
        public int LastKnownRankPoints { get; private set; }

        /// <summary>Fires with (totalEarned, totalSpent) when totals change from a refresh.</summary>
        public event System.Action<long, long> OnTotalsChanged;

        protected override void Awake()
        {
            base.Awake();
            // Subscribing to its own events lets the base class's connection detection and
            // RefreshBalance/RefreshStatus drive this display without overriding them.
            OnConnectionChanged += OnConnectionStateChanged;
            OnBalanceChanged += OnBalanceUpdated;
            // Placeholders are shown from the start, since no data exists until the first fetch
            // after connecting.
            ShowOffline();
        }

        protected override void OnDestroy()
        {
            OnConnectionChanged -= OnConnectionStateChanged;
            OnBalanceChanged -= OnBalanceUpdated;
            // Handlers are removed before base.OnDestroy releases the shared client.
            base.OnDestroy();
        }

        protected override void Update()
        {
            base.Update();

            // An interval of 0 disables polling; data then changes only on connect, on
            // ForceRefresh, or through balance events.
            if (autoRefreshInterval <= 0f) return;
            if (!IsConnected) return;

            // Unscaled time keeps polling while Time.timeScale is 0. With the default 0.5 s at 60
            // fps, a fetch is sent about every 30 frames.
            refreshTimer += Time.unscaledDeltaTime;
            if (refreshTimer >= autoRefreshInterval)
            {
                // Reset to zero rather than reduced by the interval, so any overshoot is dropped
                // instead of carried into the next period.
                refreshTimer = 0f;
                FetchFullData();
            }
        }

        private void OnConnectionStateChanged(bool connected)
        {
            if (connected)
            {
                // Runs in the same frame that base Update sees the link come up, so labels fill
                // without waiting for the first poll.
                FetchFullData();
            }
            else
            {
                ShowOffline();
            }
        }

        private void OnBalanceUpdated(long newBalance)
        {
            UpdateBalanceText(newBalance);
        }

        /// <summary>
        /// Force an immediate refresh of all displayed data.
        /// </summary>
        public void ForceRefresh()
        {
            // Besides warning, the labels are reset to placeholders so stale numbers are not left
            // showing.
            if (!IsConnected)
            {
                Debug.LogWarning("[PointViewer] Not connected. Cannot refresh.");
                ShowOffline();
                return;
            }
            FetchFullData();
        }

        /// <summary>
        /// Relies on callers having checked IsConnected; it calls the client directly with no check
        /// of its own.
        /// </summary>
        private void FetchFullData()
        {
            client.GetPoints((response) =>
            {
                LastKnownBalance = response.balance;
                LastKnownTotalEarned = response.totalEarned;
                LastKnownTotalSpent = response.totalSpent;
                LastKnownWinStreak = response.winStreak;
                LastKnownTotalWins = response.totalWins;
                LastKnownTotalLosses = response.totalLosses;
                LastKnownRankPoints = response.rankPoints;
                // A null tier is cached as an empty string, while the label below receives the raw
                // value and shows offlineText for null or empty.
                LastKnownRankTier = response.rankTier ?? "";

                UpdateBalanceText(response.balance);
                UpdateEarnedText(response.totalEarned);
                UpdateSpentText(response.totalSpent);
                UpdateWinStreakText(response.winStreak);
                UpdateRankText(response.rankTier);
                UpdateRankPointsText(response.rankPoints);

                // This also reaches OnBalanceUpdated, which writes the balance label again with
                // the same value, and it notifies outside subscribers.
                RaiseBalanceChanged(response.balance);
                OnTotalsChanged?.Invoke(response.totalEarned, response.totalSpent);
            });
        }

        private void UpdateBalanceText(long balance)
        {
            // N0 groups digits per the current culture with no decimals, so 1500 with the default
            // format becomes "1,500 pt" in an English culture.
            if (balanceText != null)
                balanceText.text = string.Format(balanceFormat, balance.ToString("N0"));
        }

        private void UpdateEarnedText(long earned)
        {
            if (earnedTotalText != null)
                earnedTotalText.text = string.Format(earnedFormat, earned.ToString("N0"));
        }

        private void UpdateSpentText(long spent)
        {
            if (spentTotalText != null)
                spentTotalText.text = string.Format(spentFormat, spent.ToString("N0"));
        }

        private void UpdateWinStreakText(int streak)
        {
            if (winStreakText == null) return;
            // A streak of zero or less blanks the label instead of showing "0 Win Streak".
            winStreakText.text = streak > 0 ? string.Format(winStreakFormat, streak) : "";
        }

        private void UpdateRankText(string tier)
        {
            // An empty tier shows offlineText, so the rank label then reads the same as when
            // offline.
            if (rankText != null)
                rankText.text = string.IsNullOrEmpty(tier) ? offlineText : string.Format(rankFormat, tier);
        }

        private void UpdateRankPointsText(int points)
        {
            if (rankPointsText != null)
                rankPointsText.text = string.Format(rankPointsFormat, points.ToString("N0"));
        }

        /// <summary>
        /// The win streak label is blanked rather than given offlineText, matching how a zero
        /// streak is shown.
        /// </summary>
        private void ShowOffline()
        {
            if (balanceText != null) balanceText.text = offlineText;
            if (earnedTotalText != null) earnedTotalText.text = offlineText;
            if (spentTotalText != null) spentTotalText.text = offlineText;
            if (winStreakText != null) winStreakText.text = "";
            if (rankText != null) rankText.text = offlineText;
            if (rankPointsText != null) rankPointsText.text = offlineText;
        }
    }
}
