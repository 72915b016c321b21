/*
 * Drives a per-frame status overlay for one bound IGameSession: Bind stores the session, and
 * Update reads its phase, round, chips and current decision timer and writes them into TextMeshPro
 * texts. Each text's parent root is switched on or off with it, so an empty string also hides any
 * background band. Root visibility is settled before any values are written, and outside the five
 * synced phases the panel hides itself and returns early. The status string is compared with
 * prevStatus so the change feedback plays once per new non-empty text. The countdown bar times
 * each decision on the device's unscaled clock and restarts whenever the session reports a new
 * start timestamp.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Blackjack.Views.Panels
{
    /// <summary>
    /// ゲーム状態表示パネル。TextMeshProUGUI のみ（BlackjackView の単一 Text 実装は廃止）。
    ///
    /// 含むもの:
    /// - statusText   : "waiting" / "ベット" / "あなたのターン" / "ディーラー" / "ラウンド終了" など
    /// - playerTotal  : 常に空（点数は HandView 側で表示）
    /// - dealerTotal  : 常に空（点数は HandView 側で表示）
    /// - chipsText    : 自分のチップ数（ベット中・プレイ中はベット分を差し引く）
    /// - roundText    : "ROUND N"
    /// - countdownBar : 自分の判断待ちの残り時間
    ///
    /// 含まないもの:
    /// - カード表示（HandView 側）
    /// - 操作ボタン（HitButtons / BetButtons 側）
    /// </summary>
    public sealed class GameStatusPanel : MonoBehaviour, IGamePanel
    {
        // 前回 MyDecision 状態（新しい状態検知で timer 再起動）
        private long _lastMyDecisionStartedAtMs;

        [Header("Texts")]
        [SerializeField] private TMP_Text statusText;
        /// <summary>
        /// Update clears this and dealerTotalText to an empty string on every synced frame; nothing
        /// else writes them.
        /// </summary>
        [SerializeField] private TMP_Text playerTotalText;
        [SerializeField] private TMP_Text dealerTotalText;
        [Tooltip("チップ数値 (例: '100')。ラベル『CHIPS』とは別管理。")]
        [SerializeField] private TMP_Text chipsText;
        [Tooltip("チップ用ラベル (例: 'CHIPS')。アサインされていれば L10n の 'chips' キーで自動更新。null でも無害。")]
        [SerializeField] private TMP_Text chipsLabelText;
        /// <summary>
        /// Update writes an empty string here on every synced frame, which through SetTextWithRoot
        /// also deactivates its root.
        /// </summary>
        [SerializeField] private TMP_Text currentBetText;
        [SerializeField] private TMP_Text roundText;

        /// <summary>
        /// An unassigned root makes SetTextWithRoot fall back to the text's direct parent, but
        /// Update's SetActiveIfChanged skips null roots, so outside synced phases it hides assigned
        /// roots only.
        /// </summary>
        [Header("Text Roots (帯背景を敷ける親 GameObject — text が空の時 SetActive(false))")]
        [Tooltip("StatusText の親。背景帯 (Image) などはここに子として配置。null なら自動で statusText の親を使う。")]
        [SerializeField] private GameObject statusTextRoot;
        [Tooltip("RoundText の親。")]
        [SerializeField] private GameObject roundTextRoot;
        [Tooltip("ChipsText の親。")]
        [SerializeField] private GameObject chipsTextRoot;
        [Tooltip("CurrentBetText の親。")]
        [SerializeField] private GameObject currentBetTextRoot;

        [Header("Hand Refs (実際にシーン上にあるカードと同期)")]
        [Tooltip("プレイヤー HandView。CardCount=0 の間は YOU 表示を空に、それ以外は face-up カードの合計を表示。")]
        [SerializeField] private HandView playerHandView;
        [Tooltip("ディーラー HandView。CardCount=0 の間は DEALER 表示を空に、face-down カードがあれば '+ ?' を付ける。")]
        [SerializeField] private HandView dealerHandView;

        [Header("Countdown Bar")]
        [Tooltip("Image (Filled Horizontal) - fillAmount を 0..1 で操作")]
        [SerializeField] private Image countdownBar;
        [Tooltip("Bar の色: 全体時間でグラデーション (緑→黄→赤)")]
        [SerializeField] private Color countdownColorFull = new Color(0.4f, 0.95f, 0.4f);
        [SerializeField] private Color countdownColorMid  = new Color(1.0f, 0.85f, 0.3f);
        [SerializeField] private Color countdownColorLow  = new Color(1.0f, 0.4f, 0.4f);

        // 端末ローカルでの持続時間カウント (端末間時刻ずれ非依存)
        private float _localTimerStartUnscaled = -1f;
        /// <summary>
        /// A start of -1 marks that no local timer is running; HideAndReset restores this together
        /// with a zero duration.
        /// </summary>
        private float _localTimerDurationSec   = 0f;

        [Header("Feedbacks")]
        [Tooltip("statusText が変化した瞬間に再生")]
        [SerializeField] private MMF_Player statusTextChangeFeedbacks;

        private IGameSession session;
        /// <summary>
        /// Bind resets this to empty, and an empty resolved status then matches it, so no write or
        /// feedback happens.
        /// </summary>
        private string prevStatus = "";

        // ------------------------------------------------------------
        // 毎フレーム: DisplayCountdown.cs 相当
        /// <summary>
        /// 端末ローカルの state 開始を自前で計測する方式。
        /// clock.myDecision.startedAtMs は firebase.App.now.millis() 基準で、
        /// サーバー計算の絶対時刻のため端末間時刻ずれがあるとタイマーが速く減ってしまう。
        /// 端末側で state 変化を検知 → Time.unscaledTime で持続時間カウントダウンする。
        /// </summary>
        private void UpdateCountdownBar()
        {
            if (countdownBar == null) return;

            // The bar's parent is treated as the visible root, whose own Image serves as the
            // background; a bar with no parent is its own root.
            GameObject barRootGo = countdownBar.transform.parent != null
                ? countdownBar.transform.parent.gameObject
                : countdownBar.gameObject;

            string myType = session.MyDecisionType ?? "";
            long   sAt    = session.MyDecisionStartedAtMs;
            int    dMs    = session.MyDecisionDurationMs;

            // Only these five decision types show the bar; any other type, including a null one
            // mapped to "", hides it and clears the timer state.
            bool isMeaningful =
                myType == "bet"
                || myType == "insurance"
                || myType == "split"
                || myType == "playerAction"
                || myType == "handAdvance";

            // Clearing the stored timestamp here means that the next non-zero start value always
            // restarts the local timer.
            if (!isMeaningful || sAt == 0L)
            {
                HideAndReset(barRootGo);
                return;
            }

            // state 変化検知 → ローカルカウント起点にリセット
            if (sAt != _lastMyDecisionStartedAtMs)
            {
                // The server timestamp serves only to detect a new decision; a 15000 ms duration,
                // for example, becomes 15 s counted from the local unscaled clock.
                _lastMyDecisionStartedAtMs = sAt;
                _localTimerStartUnscaled = Time.unscaledTime;
                _localTimerDurationSec = dMs / 1000f;
            }

            // A non-positive duration keeps the bar hidden without clearing the stored timestamp,
            // so it stays hidden until a different timestamp arrives.
            if (_localTimerStartUnscaled < 0f || _localTimerDurationSec <= 0f)
            {
                SetBarVisible(barRootGo, false);
                return;
            }

            // unscaledTime ignores Time.timeScale, so slowing or pausing the game does not stretch
            // the countdown.
            float elapsed = Time.unscaledTime - _localTimerStartUnscaled;
            // After expiry the bar hides but the timestamp is kept, so the same decision does not
            // bring it back.
            if (elapsed >= _localTimerDurationSec)
            {
                SetBarVisible(barRootGo, false);
                return;
            }

            // E.g. 6 s into 15 s gives pct = 1 - 6/15 = 0.6, a fill of 0.6 and a colour Lerp(mid,
            // full, 0.2).
            float pct = Mathf.Clamp01(1f - elapsed / _localTimerDurationSec);
            SetBarVisible(barRootGo, true);
            countdownBar.fillAmount = pct;

            // 色: 残り 50% 超で緑→黄, 残り 50% 以下で黄→赤
            Color c = pct > 0.5f
                ? Color.Lerp(countdownColorMid, countdownColorFull, (pct - 0.5f) * 2f)
                : Color.Lerp(countdownColorLow, countdownColorMid, pct * 2f);
            countdownBar.color = c;
        }

        private void HideAndReset(GameObject barRootGo)
        {
            SetBarVisible(barRootGo, false);
            _lastMyDecisionStartedAtMs = 0L;
            _localTimerStartUnscaled = -1f;
            _localTimerDurationSec = 0f;
        }

        /// <summary>
        /// Toggles the root object, the bar Image and a background Image on the root, each only
        /// when its state differs; a null root leaves everything unchanged.
        /// </summary>
        private void SetBarVisible(GameObject barRootGo, bool visible)
        {
            if (barRootGo == null) return;
            if (barRootGo.activeSelf != visible) barRootGo.SetActive(visible);
            if (countdownBar != null && countdownBar.enabled != visible) countdownBar.enabled = visible;
            var barBg = barRootGo.GetComponent<Image>();
            if (barBg != null && barBg.enabled != visible) barBg.enabled = visible;
        }

        // ---------- Status ----------

        private void UpdateStatus()
        {
            if (statusText == null) return;
            string text = ResolveStatusText();
            // The comparison is against the last resolved string, not statusText.text, so writes
            // and feedback happen only on transitions; a change to empty updates silently.
            if (text != prevStatus)
            {
                SetTextWithRoot(statusText, statusTextRoot, text);
                prevStatus = text;
                if (!string.IsNullOrEmpty(text))
                    FeedbackGate.Play(statusTextChangeFeedbacks);
            }
        }

        // text 代入と同時に親 root の show/hide を同期。空なら root も SetActive(false)。
        private static void SetTextWithRoot(TMP_Text text, GameObject root, string value)
        {
            if (text == null) return;
            text.text = value;
            // An empty value hides the explicit root, or else the text's parent; with neither,
            // only the text is set.
            var go = root != null ? root : (text.transform.parent != null ? text.transform.parent.gameObject : null);
            if (go == null) return;
            bool shouldShow = !string.IsNullOrEmpty(value);
            if (go.activeSelf != shouldShow) go.SetActive(shouldShow);
        }

        private static void SetActiveIfChanged(GameObject go, bool active)
        {
            if (go != null && go.activeSelf != active) go.SetActive(active);
        }

        /// <summary>
        /// On the local player's turn, bust is checked before blackjack and a plain 21 shows a
        /// literal "21!"; on another player's turn their display name is shown, or nothing.
        /// </summary>
        private string ResolveStatusText()
        {
            switch (session.Phase)
            {
                case GamePhase.WaitingPlayers: return L10n.T("waiting");
                case GamePhase.Betting:        return L10n.T("place_bets");
                case GamePhase.PlayerTurn:
                {
                    if (session.IsMyTurn)
                    {
                        var h = session.GetHand(session.ActiveHandIndex);
                        if (h != null)
                        {
                            if (h.IsBust)       return L10n.T("bust");
                            if (h.IsBlackjack)  return L10n.T("blackjack_excl");
                            if (h.Total == 21)  return "21!";
                        }
                        return L10n.T("your_turn");
                    }
                    if (string.IsNullOrEmpty(session.CurrentTurnDisplayName)) return "";
                    return session.CurrentTurnDisplayName;
                }
                case GamePhase.DealerTurn:     return L10n.T("dealers_turn");
                case GamePhase.RoundSettlement:return L10n.T("round_end");
                case GamePhase.RoundPrepare:   return "";
                default:                       return "";
            }
        }

        // ---------- IGamePanel ----------

        public void Bind(IGameSession session)
        {
            // Drops any previous session first, so rebinding starts from a clean state.
            Unbind();
            this.session = session;
            // 初回 Update で必ず反映されるよう前回値をクリア。
            // （Phase が Betting 等で固定された状態でも 'place_bets' 等が
            //  Bind 直後に確実に描画される → 'Waiting' 残置バグ防止）
            prevStatus = "";
        }

        public void Unbind()
        {
            session = null;
        }

        private void OnDestroy()
        {
            Unbind();
        }

        private void Update()
        {
            if (session == null) return;

            // サーバ同期前 (連続戦で Idle 遷移中の WaitingPlayers) はパネル非表示。
            // root 未アサインの remote 配置が消えない問題への防御。
            GamePhase phaseNow = session.Phase;
            // WaitingPlayers and any phase not listed count as unsynced, which hides the panel.
            bool syncedOrPlaying =
                phaseNow == GamePhase.Betting          ||
                phaseNow == GamePhase.PlayerTurn       ||
                phaseNow == GamePhase.DealerTurn       ||
                phaseNow == GamePhase.RoundSettlement  ||
                phaseNow == GamePhase.RoundPrepare;

            // 値更新より前にパネル root の visibility をコントロール。
            // 値が変わってから hide しても境界フレームで「Waiting」が一瞬映る。
            SetActiveIfChanged(statusTextRoot, syncedOrPlaying);
            SetActiveIfChanged(chipsTextRoot, syncedOrPlaying);
            SetActiveIfChanged(roundTextRoot, syncedOrPlaying);
            if (chipsLabelText != null) SetActiveIfChanged(chipsLabelText.gameObject, syncedOrPlaying);
            // Only the bar's visibility changes here; its timer fields are kept, so if the same
            // decision timestamp is still reported later the countdown resumes from its original
            // local start.
            if (!syncedOrPlaying)
            {
                // countdown bar は呼ばない (Hide のみ実行される想定)
                if (countdownBar != null)
                {
                    GameObject barRootGo = countdownBar.transform.parent != null
                        ? countdownBar.transform.parent.gameObject
                        : countdownBar.gameObject;
                    SetBarVisible(barRootGo, false);
                }
                return;
            }

            // Round 番号
            if (roundText != null)
            {
                // A RoundIndex of 0 or below shows the waiting text instead of a round number.
                string r = session.RoundIndex > 0
                    ? $"{L10n.T("round")} {session.RoundIndex}"
                    : L10n.T("waiting");
                SetTextWithRoot(roundText, roundTextRoot, r);
            }

            // Chips: 表示上は BlackjackView.UpdateAllChipsDisplayNonAlloc 相当。
            // session.Chips は最新 result の chipsAfter を反映する想定。
            // Bet 中・Player ターン中・Dealer ターン中はベット分を引いた値を表示。
            if (chipsText != null)
            {
                int shown = session.Chips;
                GamePhase p = session.Phase;
                // E.g. 500 chips with a bet of 100 shows 400 during Betting or either turn but 500
                // in RoundSettlement or RoundPrepare; a bet larger than the chips is clamped to 0.
                if (p == GamePhase.Betting || p == GamePhase.PlayerTurn
                    || p == GamePhase.DealerTurn)
                {
                    shown -= session.CurrentBet;
                }
                if (shown < 0) shown = 0;
                SetTextWithRoot(chipsText, chipsTextRoot, shown.ToString());
            }
            if (chipsLabelText != null)
            {
                string label = L10n.T("chips");
                // Comparing first avoids assigning the same string to the TMP text every frame.
                if (chipsLabelText.text != label)
                    chipsLabelText.text = label;
            }

            // CurrentBet 表示は廃止（プレイ中 / 結果中の誤認を避ける）
            SetTextWithRoot(currentBetText, currentBetTextRoot, "");

            if (playerTotalText != null)
            {
                // 数字は HandView 側の ATH/AHH と重複するため空にする（status のみ表示）
                playerTotalText.text = "";
            }

            if (dealerTotalText != null)
            {
                dealerTotalText.text = "";
            }

            // Status and bar run last, after the roots have been made visible for this frame.
            UpdateStatus();
            UpdateCountdownBar();
        }
    }
}
