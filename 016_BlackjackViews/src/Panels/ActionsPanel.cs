/*
 * Drives the local player's blackjack action buttons (Hit, Stand, Double) and the insurance and
 * split Yes/No prompts, and forwards each press to a bound IGameSession. Bind stores the session
 * and its event bus and wires the button listeners. Each Update frame then derives visibility from
 * the session phase, whose turn it is, InitialDealComplete and the orchestrator's pending card
 * animation. On each visibility change it publishes begin or end events on the bus, and it reports
 * prompt-ready acks through ButtonReadyAcker. Nothing is shown until Bind has run and
 * MarkInitialDealComplete has been called for the round.
 */
using Blackjack.Adapters;
using Minigame.Shell.Fsm;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;

namespace Blackjack.Views.Panels
{
    /// <summary>
    /// アクションボタン群 View。IGamePanel 実装。
    /// - Hit / Stand / Double 押下 → session にリクエスト、ボタンローカル FB 再生
    /// - Split   押下 → session.RequestSplit() + split_click FB
    /// - Insurance 押下 → session.RequestInsurance(yes)
    /// - Hit / Double 押下後は、カード配布アニメ完了（またはタイムアウト）までボタンを隠す（多重押下防止）
    ///
    /// Split ボタンは常時非表示。Split プロンプト (Y/N) 経由で決定するため、
    /// スタンドアロンの Split ボタンは使わない。
    /// </summary>
    public sealed class ActionsPanel : MonoBehaviour, IGamePanel
    {
        /// <summary>
        /// Update re-activates this object on any frame it is found inactive, so deactivating it
        /// elsewhere lasts at most one frame.
        /// </summary>
        [Tooltip("ActionsGroup GameObject (常時 active 維持、子ボタン個別 fade)")]
        [SerializeField] private GameObject panelRoot;

        [Header("Buttons - Normal")]
        [SerializeField] private Button hitButton;
        [SerializeField] private Button standButton;
        [SerializeField] private Button doubleButton;
        [Tooltip("旧スタンドアロン Split ボタン (現在は使わない: Split プロンプト Y/N 経由で決定)。空でも問題ないが、シーンにある場合は常時非表示にする。")]
        [SerializeField] private Button splitButton;

        [Header("Buttons - Insurance Prompt (Y/N)")]
        [SerializeField] private GameObject insurancePromptRoot;
        [SerializeField] private Button insuranceYesButton;
        [SerializeField] private Button insuranceNoButton;

        [Header("Buttons - Split Prompt (Y/N)")]
        [SerializeField] private GameObject splitPromptRoot;
        [SerializeField] private Button splitYesButton;
        [SerializeField] private Button splitNoButton;

        [Header("Feedbacks")]
        [SerializeField] private MMF_Player hitClickFeedbacks;
        [SerializeField] private MMF_Player standClickFeedbacks;
        [SerializeField] private MMF_Player doubleClickFeedbacks;
        [SerializeField] private MMF_Player splitClickFeedbacks;

        [Header("Camera Hooks")]
        [Tooltip("ヒット/スタンド時に山2ならデフォルト位置へ戻すため、HandsView を参照する。")]
        [SerializeField] private HandsView handsView;

        [Header("Orchestrator Hooks")]
        [Tooltip("Hit/Double 押下後、orchestrator のカード配布アニメ完了までボタンを完全に hide するため参照する。未割当時は実行時に scene 内から取得。")]
        [SerializeField] private RoundOrchestrator orchestrator;

        /// <summary>決定 UI の提示 ack。共通実装 ButtonReadyAcker。</summary>
        private readonly ButtonReadyAcker _acker =
            new ButtonReadyAcker(ButtonReadyAcker.DefaultWatchdogSec);

        /// <summary>
        /// Stays null until Bind and is cleared by Unbind. Update returns immediately while it is
        /// null, so no button state changes before binding.
        /// </summary>
        private IGameSession session;
        /// <summary>
        /// Set by Hit and Double and cleared in Update. It clears once the orchestrator has been
        /// seen busy and is idle again, or when the timeout elapses. actionPendingSawBusy stops it
        /// clearing in the frames before the card animation starts.
        /// </summary>
        private bool actionPending;
        private bool actionPendingSawBusy;
        private float actionPendingT;
        /// <summary>
        /// Measured in seconds accumulated from Time.deltaTime, which is scaled time. At a time
        /// scale of 0.5 it therefore takes 16 real seconds.
        /// </summary>
        private const float ACTION_PENDING_TIMEOUT = 8f;
        /// <summary>
        /// Cached in Bind. Its IsFullyShown is the ack gate for playerAction and handAdvance
        /// decisions. When it is null that gate never opens.
        /// </summary>
        private ButtonShowHide _hitButtonShowHide;
        private BlackjackEventBus bus;

        /// <summary>
        /// These hold the previous frame's visibility so that bus events fire only on transitions.
        /// Bind resets them to false.
        /// </summary>
        private bool prevInsuranceVisible;
        private bool prevSplitPromptVisible;
        private bool prevNormalVisible;
        private bool prevInPlay;
        /// <summary>
        /// Holds the latest Yes/No choice and is reported in InsurancePromptEnd when the prompt
        /// hides. It is reset to false when the prompt appears, so a prompt that closes without a
        /// press reports false. splitAcceptedPending works the same way.
        /// </summary>
        private bool insuranceAcceptedPending;
        private bool splitAcceptedPending;
        /// <summary>
        /// True between ActionButtonsRevealBegin and its End. Either hiding the normal buttons or
        /// the playerAction/handAdvance ack closes it, whichever comes first, so End is published
        /// at most once per Begin.
        /// </summary>
        private bool openActionButtonsReveal;
        private System.Action<string> _sendAckAndPublish;

        /// <summary>
        /// Buttons and prompts stay hidden while this is false. It is set by
        /// MarkInitialDealComplete and cleared by ResetForNewRound and by Unbind.
        /// </summary>
        public bool InitialDealComplete { get; set; }

        /// <summary>
        /// 新ラウンド開始時に、配布完了フラグ・押下待ち状態・ack 状態をリセットする。
        /// </summary>
        public void ResetForNewRound()
        {
            InitialDealComplete = false;
            actionPending = false;
            actionPendingSawBusy = false;
            actionPendingT = 0f;
            _acker.Reset(); // await 中の旧 decision の ack を誤送信しない
        }

        /// <summary>
        /// RoundOrchestrator の Sequence 完全終端で呼ばれる。
        /// 表示ロジックを Update フレームに戻し、ここでは「許可フラグ」を ON にするだけ。
        /// </summary>
        public void MarkInitialDealComplete()
        {
            InitialDealComplete = true;
        }

        /// <summary>
        /// Arms actionPending before sending the request, so from the next Update the normal
        /// buttons hide until the dealt card's animation finishes.
        /// </summary>
        private void OnHit()
        {
            actionPending = true;
            actionPendingSawBusy = false;
            actionPendingT = 0f;
            session?.RequestHit();
            Play(hitClickFeedbacks);
        }

        private void OnStand()
        {
            // Notifies HandsView before sending the request. Stand does not arm actionPending, so
            // the buttons hide only when the turn moves on or the orchestrator reports pending.
            handsView?.NotifyPlayerActionRequested();
            session?.RequestStand();
            Play(standClickFeedbacks);
        }

        /// <summary>
        /// Same pending handling as OnHit, because a double also deals a card.
        /// </summary>
        private void OnDouble()
        {
            actionPending = true;
            actionPendingSawBusy = false;
            actionPendingT = 0f;
            session?.RequestDouble();
            Play(doubleClickFeedbacks);
        }

        private void OnSplit()
        {
            session?.RequestSplit();
            Play(splitClickFeedbacks);
        }

        /// <summary>
        /// Records the choice before the request so that InsurancePromptEnd can report it when the
        /// prompt hides.
        /// </summary>
        private void OnInsuranceYes()
        {
            insuranceAcceptedPending = true;
            session?.RequestInsurance(true);
        }

        private void OnInsuranceNo()
        {
            insuranceAcceptedPending = false;
            session?.RequestInsurance(false);
        }

        /// <summary>
        /// Only Yes plays the split click feedback; No plays none.
        /// </summary>
        private void OnSplitYes()
        {
            splitAcceptedPending = true;
            session?.RequestSplitDecision(true);
            Play(splitClickFeedbacks);
        }

        private void OnSplitNo()
        {
            splitAcceptedPending = false;
            session?.RequestSplitDecision(false);
        }

        private static void Play(MMF_Player p)
        {
            FeedbackGate.Play(p);
        }

        // ======== ボタン表示/活性制御 ========

        private void Update()
        {
            if (session == null) return;
            // Both conditions are needed: the phase must be PlayerTurn and the session must report
            // that it is this player's turn.
            bool myTurn = session.Phase == Logic.GamePhase.PlayerTurn && session.IsMyTurn;
            bool dealStarted = myTurn && InitialDealComplete;

            // 操作パネル (ActionsGroup) は常時 active を維持し、子ボタンを個別に表示/非表示する。
            if (panelRoot != null && !panelRoot.activeSelf)
            {
                panelRoot.SetActive(true);
            }

            // 山2の再配布待ちもカード演出中として扱い、ボタンを完全に消して待つ。
            bool cardOrPostPending = orchestrator != null && orchestrator.IsPlayerCardOrPostPending;

            // Example: Hit is pressed, the orchestrator is pending for several frames (SawBusy
            // becomes true), then goes idle, and the flag clears that frame. If the orchestrator
            // is never pending, for instance when none was found, the flag clears only after the
            // 8-second timeout.
            if (actionPending) {
                actionPendingT += Time.deltaTime;
                if (cardOrPostPending)
                    actionPendingSawBusy = true;
                bool completed = actionPendingSawBusy && !cardOrPostPending;
                bool timedOut = actionPendingT >= ACTION_PENDING_TIMEOUT;
                if (completed || timedOut)
                    actionPending = false;
            }
            bool localActionPending = actionPending || cardOrPostPending;
            bool insuranceVisible = dealStarted && session.InsurancePending;
            bool splitPromptVisible = dealStarted && session.SplitPending;
            // Prompts take precedence. While InsurancePending or SplitPending is true, the normal
            // buttons stay hidden even when no action is pending.
            bool normalVisible = dealStarted && !insuranceVisible && !splitPromptVisible && !localActionPending;

            // Begin resets the accepted flag first, so End reports only a press made while this
            // prompt was showing.
            if (insuranceVisible != prevInsuranceVisible) {
                if (insuranceVisible) {
                    insuranceAcceptedPending = false;
                    bus?.Publish(new InsurancePromptBegin());
                } else {
                    bus?.Publish(new InsurancePromptEnd(insuranceAcceptedPending));
                }
                prevInsuranceVisible = insuranceVisible;
            }
            if (splitPromptVisible != prevSplitPromptVisible) {
                if (splitPromptVisible) {
                    splitAcceptedPending = false;
                    bus?.Publish(new SplitPromptBegin());
                } else {
                    bus?.Publish(new SplitPromptEnd(splitAcceptedPending));
                }
                prevSplitPromptVisible = splitPromptVisible;
            }
            if (normalVisible != prevNormalVisible) {
                if (normalVisible) {
                    openActionButtonsReveal = true;
                    bus?.Publish(new ActionButtonsRevealBegin());
                } else if (openActionButtonsReveal) {
                    openActionButtonsReveal = false;
                    bus?.Publish(new ActionButtonsRevealEnd());
                }
                prevNormalVisible = normalVisible;
            }
            // Fires on the single frame when this player's turn ends while the phase is still
            // PlayerTurn, meaning someone else is now acting. prevInPlay is updated every frame.
            if (prevInPlay && !myTurn && session.Phase == Logic.GamePhase.PlayerTurn) {
                bus?.Publish(new WaitOthersBegin());
            }
            prevInPlay = myTurn;

            SetActive(hitButton, normalVisible);
            SetActive(standButton, normalVisible);
            // Double is shown only when the session allows doubling, on top of the normal
            // visibility.
            SetActive(doubleButton, normalVisible && session.CanDouble);
            // Split は Split プロンプト (Y/N) 経由で決定するため、
            // スタンドアロンの Split ボタンは常時非表示。
            SetActive(splitButton, false);

            // Comparing with activeSelf avoids calling SetActive every frame.
            if (insurancePromptRoot != null && insurancePromptRoot.activeSelf != insuranceVisible) {
                insurancePromptRoot.SetActive(insuranceVisible);
            }
            if (splitPromptRoot != null && splitPromptRoot.activeSelf != splitPromptVisible) {
                splitPromptRoot.SetActive(splitPromptVisible);
            }

            // req 処理中の decision 種別ごとの、可視ボタン側の提示完了 ack（共通実装 ButtonReadyAcker）
            UpdateButtonReadyAck(insuranceVisible, splitPromptVisible, normalVisible);

            // Activeは「ゲーム状態としてその操作が可能か」。
            // バリューで決まる可視性(CanDouble等)とは別軸。
            // Hit/Stdはまず対象データがあるかで判定し、可視性とは別に非活性表示できるようにする。
            if (!dealStarted || insuranceVisible || splitPromptVisible)
                return;

            var h = session.GetHand(session.ActiveHandIndex);
            // Example: a hand totalling 21 is neither bust nor under 21, so Hit and Stand stay
            // visible but non-interactable. A missing hand also disables them. Double's
            // interactable follows CanDouble only.
            bool actable = h != null && !h.IsBust && h.Total < 21;
            SetActable(hitButton, actable);
            SetActable(standButton, actable);
            SetActable(doubleButton, session.CanDouble);
        }

        /// <summary>
        /// req 処理中の decision 種別ごとに、決定 UI の提示完了 ack を ButtonReadyAcker.Tick に委譲する。
        /// - insurance: insurance プロンプト表示中かつ insurancePromptRoot が active
        /// - split:     split プロンプト表示中かつ splitPromptRoot が active
        /// - playerAction/handAdvance: 通常ボタン表示中、Hit ボタンの ButtonShowHide が表示完了
        /// - それ以外: ack 対象外
        /// 送出コールバック未登録時は session.SendButtonReady に直接送る。
        /// </summary>
        private void UpdateButtonReadyAck(bool insuranceVisible, bool splitVisible, bool normalVisible)
        {
            if (session == null) return;
            // A null decision type becomes an empty string, which falls to the default case and is
            // not handled here.
            string decType = session.MyDecisionType ?? "";
            bool isHandledHere;
            bool isShown;
            bool gateOpen;
            switch (decType)
            {
                case "insurance":
                    isHandledHere = true;
                    isShown = insuranceVisible;
                    gateOpen = insuranceVisible && insurancePromptRoot != null && insurancePromptRoot.activeSelf;
                    break;
                case "split":
                    isHandledHere = true;
                    isShown = splitVisible;
                    gateOpen = splitVisible && splitPromptRoot != null && splitPromptRoot.activeSelf;
                    break;
                case "playerAction":
                case "handAdvance":
                {
                    // playerAction / handAdvance 共通。
                    isHandledHere = true;
                    isShown = normalVisible;
                    // For the normal buttons, readiness means the Hit button's show animation has
                    // fully finished, not merely that it was told to show.
                    gateOpen = _hitButtonShowHide != null && _hitButtonShowHide.IsFullyShown;
                    break;
                }
                default:
                    isHandledHere = false;
                    isShown = false;
                    gateOpen = false;
                    break;
            }
            // Uses unscaled time so watchdog timing is unaffected by the time scale. A null
            // decision id is passed as an empty string.
            _acker.Tick(Time.unscaledTime, session.MyDecisionId ?? "", session.MyDecisionStartedAtMs,
                isHandledHere, isShown, gateOpen,
                _sendAckAndPublish ?? new System.Action<string>(session.SendButtonReady));
        }

        // ======== ボタン制御ヘルパー ========

        /// <summary>
        /// ボタンの "可視性". ButtonShowHide (MMF 駆動) があれば MMF → GameObject の再生経由に委ねる
        /// (transform 手書き禁止の制約回避)。なければ GameObject.SetActive に直接マップ (後方互換)。
        /// </summary>
        private static void SetActive(Button b, bool active)
        {
            if (b == null) return;
            // A ButtonShowHide component, when present, takes over visibility. Otherwise the
            // GameObject is toggled only when its state differs.
            var sh = b.GetComponent<ButtonShowHide>();
            if (sh != null) {
                sh.SetVisible(active);
                return;
            }
            if (b.gameObject.activeSelf != active) b.gameObject.SetActive(active);
        }

        private static void SetActable(Button b, bool actable)
        {
            if (b != null) b.interactable = actable;
        }

        // ======== ライフサイクル ========

        /// <summary>session を結線し、ボタンのリスナーと提示 ack の送出コールバックを登録する。</summary>
        public void Bind(IGameSession session)
        {
            // Unbinding first means a repeated Bind does not stack duplicate listeners.
            Unbind();
            this.session = session;
            bus = session.EventBus;
            // Because these start false, the first frame after Bind publishes Begin for anything
            // already visible but never an unmatched End.
            prevInsuranceVisible = prevSplitPromptVisible = prevNormalVisible = prevInPlay = false;
            openActionButtonsReveal = false;
            // The closure reads this.session at call time, so it follows whatever session is bound
            // when the ack is sent.
            _sendAckAndPublish = id => {
                this.session?.SendButtonReady(id);
                // playerAction / handAdvance の ack 送出時、開いたままの reveal を ActionButtonsRevealEnd で閉じる
                string dt = this.session?.MyDecisionType ?? "";
                if (openActionButtonsReveal && (dt == "playerAction" || dt == "handAdvance")) {
                    openActionButtonsReveal = false;
                    bus?.Publish(new ActionButtonsRevealEnd());
                }
            };
            // FindObjectsInactive.Include lets the lookup also find a HandsView or
            // RoundOrchestrator whose object is inactive.
            if (handsView == null) handsView = FindFirstObjectByType<HandsView>(FindObjectsInactive.Include);
            if (orchestrator == null) orchestrator = FindFirstObjectByType<RoundOrchestrator>(FindObjectsInactive.Include);
            if (hitButton != null)
            {
                hitButton.onClick.AddListener(OnHit);
                // playerAction(Hit) の提示完了判定に使う ButtonShowHide
                _hitButtonShowHide = hitButton.GetComponent<ButtonShowHide>();
                if (_hitButtonShowHide == null)
                    Debug.LogWarning("[ActionsPanel] hitButton に ButtonShowHide が無い — playerAction の ack は watchdog 経由になります", this);
            }
            if (standButton != null) standButton.onClick.AddListener(OnStand);
            if (doubleButton != null) doubleButton.onClick.AddListener(OnDouble);
            // The Split button still gets a listener even though Update keeps it hidden.
            if (splitButton != null) splitButton.onClick.AddListener(OnSplit);
            if (insuranceYesButton != null) insuranceYesButton.onClick.AddListener(OnInsuranceYes);
            if (insuranceNoButton != null) insuranceNoButton.onClick.AddListener(OnInsuranceNo);
            if (splitYesButton != null) splitYesButton.onClick.AddListener(OnSplitYes);
            if (splitNoButton != null) splitNoButton.onClick.AddListener(OnSplitNo);
        }

        public void Unbind()
        {
            // RemoveAllListeners drops every listener added through AddListener, including any
            // added by other components.
            if (hitButton != null) hitButton.onClick.RemoveAllListeners();
            if (standButton != null) standButton.onClick.RemoveAllListeners();
            if (doubleButton != null) doubleButton.onClick.RemoveAllListeners();
            if (splitButton != null) splitButton.onClick.RemoveAllListeners();
            if (insuranceYesButton != null) insuranceYesButton.onClick.RemoveAllListeners();
            if (insuranceNoButton != null) insuranceNoButton.onClick.RemoveAllListeners();
            if (splitYesButton != null) splitYesButton.onClick.RemoveAllListeners();
            if (splitNoButton != null) splitNoButton.onClick.RemoveAllListeners();
            // Clearing the session makes Update return early from the next frame on. actionPending
            // and the acker are reset only by ResetForNewRound.
            session = null;
            InitialDealComplete = false;
            bus = null;
            _sendAckAndPublish = null;
        }

        private void OnDestroy()
        {
            // Unbinding here detaches the button listeners when this component is destroyed.
            Unbind();
        }
    }
}
