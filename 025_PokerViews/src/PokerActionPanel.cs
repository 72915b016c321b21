/*
 * Presents the local player's bet, draw and hand-advance decisions as buttons and forwards clicks
 * to the session. Start creates the helper objects and gets the UI either by binding to existing
 * scene objects or by building it, then binds the slider with no session. Bind later hands the
 * session and round director to each helper. Each Update with a bound session ticks the draw
 * validator and recomputes status text, button visibility, interactability and slider state from
 * MyDecisionType. It then advances the timer bar and lets ButtonReadyAcker send a ready ack once
 * the decision's button is showing. A timer expiry fires the visible, interactable bet or draw
 * button at most once per decision id.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Minigame.Shell.Fsm;
using Poker.Adapters;
using Poker.Logic;

namespace Poker.Views
{
    /// <summary>
    /// Player の意思決定要求(bet/draw/handAdvance)を提示する UI。
    /// IGameSession の決定状態を見て Play/Fold/Draw/Next ボタンを表示し、ユーザー入力で
    /// IGameSession.RequestBet/RequestFold/RequestDiscard を呼ぶ thin adapter。
    /// DecisionType を track してステータス表示とタイマーを更新する。
    /// </summary>
    public sealed class PokerActionPanel : MonoBehaviour
    {
        [SerializeField] private Canvas hostCanvas;

        [Tooltip("UI 自動生成を無効化する場合 true")]
        [SerializeField] private bool skipAutoBuild;

        [Header("Draw turn transition delay (ユーザー仕様)")]
        [Tooltip("前 player の anim 完走 → DRAW ボタン出現 までの delay (秒)")]
        [SerializeField] private float drawButtonTransitionDelaySec = 1f;

        [Header("UI sprites (BJ ref style)")]
        [SerializeField] private Sprite buttonSprite;
        [SerializeField] private Sprite timerTrackSprite;
        [SerializeField] private Sprite timerFillSprite;

        private IGameSession session;
        private PokerRoundDirector director;
        private PokerHandView selfHandView;

        private PokerActionPanelUIBuilder.UIRefs ui;
        // helper refs (Start 内で instantiate)
        private PokerActionPanelUIBuilder uiBuilder;
        private PokerActionPanelGateController gates;
        private DrawSelectionValidator drawValidator;
        private BetSliderController sliderCtrl;
        private TimerBarController timerBar;
        private StatusBandUpdater statusBandUpdater;
        /// <summary>
        /// Decision id already auto-fired by the timer. Repeated expiry reports for the same
        /// decision act only once.
        /// </summary>
        private string lastAutoFiredDecisionId = "";

        // 責務: 決定要求を 1 件ずつ Ack する (bet/draw/handAdvance)。
        private readonly ButtonReadyAcker readyAcker = new ButtonReadyAcker(ButtonReadyAcker.DefaultWatchdogSec);

        private void Start()
        {
            uiBuilder = new PokerActionPanelUIBuilder(hostCanvas, buttonSprite, timerTrackSprite, timerFillSprite);
            gates = new PokerActionPanelGateController(this, drawButtonTransitionDelaySec);
            drawValidator = new DrawSelectionValidator();
            sliderCtrl = new BetSliderController();
            timerBar = new TimerBarController();
            statusBandUpdater = new StatusBandUpdater();

            // 既存 scene ヒエラルキーからの bind 優先
            if (uiBuilder.TryBindToScene(out ui))
            {
                uiBuilder.AttachClickListeners(ui, MakeClickHandlers());
            }
            else if (!skipAutoBuild)
            {
                ui = uiBuilder.Build(transform);
                uiBuilder.MakeButtons(ref ui, MakeClickHandlers());
            }
            else
            {
                // With no scene UI and auto-build disabled, Start stops here. The slider is not
                // bound and the timer-expiry callback is never attached.
                return;
            }
            // When no canvas was assigned in the inspector, the builder's canvas is used.
            if (hostCanvas == null) hostCanvas = uiBuilder.HostCanvas;

            // SerializeField bind は Bind(session, director) より前に走る必要がある。
            sliderCtrl.Bind(null, ui.amountSlider, ui.amountLabel);
            // Only the self timer reaches this callback, and it is attached only after the UI
            // exists.
            timerBar.OnSelfTimerExpired = OnSelfTimerExpired;
        }

        private PokerActionPanelUIBuilder.ClickHandlers MakeClickHandlers() =>
            new PokerActionPanelUIBuilder.ClickHandlers
            {
                onPlay = () => session?.RequestBet(sliderCtrl?.ComputeIncrement() ?? 0),
                onFold = () => session?.RequestFold(),
                onDraw = OnDrawClicked,
                onNext = () => { }, // Next = Ready ack only
            };

        public void Bind(IGameSession s, PokerRoundDirector dir)
        {
            session = s;
            director = dir;
            // The director's hand view can still be null at this point; Update keeps retrying.
            if (director != null) selfHandView = director.SelfHandView;
            gates?.Bind(session);
            drawValidator?.Bind(session);
            // Re-binding with the real session re-hooks the slider listener, which HookListener
            // clears first, so it still fires once per change.
            sliderCtrl?.Bind(session, ui.amountSlider, ui.amountLabel);
            timerBar?.Bind(session, ui.timerBarRoot, ui.timerFill, ui.timerLabel);
        }

        private void OnDestroy()
        {
            gates?.Dispose();
            drawValidator?.Dispose();
            timerBar?.Dispose();
        }

        private void Update()
        {
            if (session == null) return;
            // Picks up the hand view as soon as the director provides one.
            if (selfHandView == null && director != null) selfHandView = director.SelfHandView;
            drawValidator?.Tick();
            UpdateUI();
            timerBar?.Update();
            TickReadyAcker();
        }

        private void UpdateUI()
        {
            if (ui.root == null || session == null) return;
            string dty = session.MyDecisionType ?? "";
            // Computed once per update and reused for the Play button label below.
            int sliderIncrement = sliderCtrl.ComputeIncrement();

            string status = StatusLabelComputer.Compute(session, dty);
            string otherStatusLabel = StatusLabelComputer.ComputeOtherStatusLabel(session);
            statusBandUpdater.Update(ui.root, ui.statusText, ui.statusBand, ui.otherStatusText,
                status, otherStatusLabel, dty, gates.IsCenterBadgeShowing,
                drawValidator.HasActiveTransientError, drawValidator.TransientErrorMessage);

            bool isBet = dty == "bet";
            bool isDraw = dty == "draw";
            bool isHandAdvance = dty == "handAdvance";
            // Draw appears only after the gate reveals it and no other seat's draw animation is
            // running. Bet actions likewise wait out another seat's bet animation.
            bool showDrawButton = isDraw && gates.DrawButtonRevealed && !gates.OtherSeatDrawAnimInFlight;
            bool canActOnBet = isBet && !gates.OtherSeatBetAnimInFlight;

            // Play and Fold additionally need the session's CanBet and CanFold respectively.
            ButtonVisibilityHelper.SetVisible(ui.btnPlay, canActOnBet && session.CanBet);
            ButtonVisibilityHelper.SetVisible(ui.btnFold, canActOnBet && session.CanFold);
            ButtonVisibilityHelper.SetVisible(ui.btnDraw, showDrawButton);
            // Next is shown for any handAdvance decision. Its click handler is empty, so its
            // visibility serves the ready ack in TickReadyAcker.
            ButtonVisibilityHelper.SetVisible(ui.btnNext, isHandAdvance);

            // 選択枚数が不正な間は DRAW ボタンを押せなくする。
            if (ui.btnDraw != null)
            {
                bool shouldBeInteractable = showDrawButton && !drawValidator.IsInvalid;
                if (ui.btnDraw.interactable != shouldBeInteractable) ui.btnDraw.interactable = shouldBeInteractable;
            }

            if (isBet) PlayButtonLabelUpdater.Update(ui.btnPlay, session, sliderIncrement);

            // 自分の bet 決定が変わるたびに slider を +0 にリセット。
            sliderCtrl.HandleAutoReset(isBet);
            // The reset runs before the visibility update, so the label and the preview published
            // when the slider appears use the zeroed value.
            sliderCtrl.UpdateVisibility(isBet, gates.BetButtonRevealed);

            // handCard クリック選択はこのフェーズかつ draw 未決定の間だけ許可する。
            if (selfHandView != null)
                selfHandView.AllowClickSelection = session.CurrentPhase == RoundPhase.Draw && !session.DrawDecided;
        }

        // ---- Ready ack (atomic per decision_id) ----
        private void TickReadyAcker()
        {
            string dty = session.MyDecisionType ?? "";
            // Only bet, draw and handAdvance map to a button. Any other decision type gives null,
            // so nothing counts as eligible.
            Button activeBtn = dty switch
            {
                "bet" => ui.btnPlay,
                "draw" => ui.btnDraw,
                "handAdvance" => ui.btnNext,
                _ => null,
            };
            bool btnVisible = activeBtn != null && activeBtn.gameObject.activeSelf;
            // Because && binds tighter than ?:, a null button falls through to btnVisible, which
            // is false. With ButtonShowHide present, "fully shown" means its fade has finished;
            // otherwise it equals plain visibility.
            bool btnFullyShown = activeBtn != null
                && activeBtn.GetComponent<ButtonShowHide>() is ButtonShowHide h ? h.IsFullyShown : btnVisible;

            // 責務: 1 件の決定要求に対する ButtonReady (Ack) を送信する。
            //   - ボタンの表示状態と decisionId を渡し、送信判定は ButtonReadyAcker に任せる。
            readyAcker.Tick(
                nowUnscaled: Time.unscaledTime,
                decisionId: session.MyDecisionId ?? "",
                startedAtMs: session.MyDecisionStartedAtMs,
                isHandledHere: !string.IsNullOrEmpty(dty),
                targetEligible: btnVisible,
                targetFullyShown: btnFullyShown,
                sendAck: id => session.SendButtonReady(id));
        }

        /// <summary>DRAW 押下。選択枚数が 5 枚以上ならエラー表示して送信しない。</summary>
        private void OnDrawClicked()
        {
            if (session == null) { Debug.LogWarning("[ActionPanel] OnDrawClicked ABORT: session null"); return; }
            // Without a hand view the mask is 0, meaning no cards selected, and a count of 0
            // passes the limit below.
            byte mask = selfHandView != null ? selfHandView.CurrentDiscardMask : (byte)0;
            int count = DrawSelectionValidator.CountSelectedBits(mask);
            Debug.Log($"[ActionPanel] OnDrawClicked CLICK fired — mask=0x{mask:X2} count={count} dty='{session.MyDecisionType}' currentActor={session.CurrentActor} mySeat={session.MySeatIndex}");
            // Five or more selected cards stops the send and shows a temporary error through the
            // validator. Nothing is published in that case.
            if (count >= 5)
            {
                drawValidator?.ShowTransientError("4枚以下しか選べません");
                Debug.LogWarning($"[ActionPanel] DRAW NG: {count} cards selected (max 4)");
                return;
            }
            Debug.Log($"[ActionPanel] DRAW SEND → DrawSelectEnd publish + RequestDiscard(mask=0x{mask:X2})");
            // DrawSelectEnd is published before RequestDiscard, and the local selection is cleared
            // only after both.
            session.EventBus.Publish(new DrawSelectEnd(session.MySeatIndex, mask));
            session.RequestDiscard(mask);
            selfHandView?.ResetDiscardSelection();
        }

        private void OnSelfTimerExpired(string decisionId)
        {
            if (session == null) return;
            if (string.IsNullOrEmpty(decisionId)) return;
            // An expiry for a decision that was already auto-fired is ignored.
            if (decisionId == lastAutoFiredDecisionId) return;
            string dty = session.MyDecisionType ?? "";
            Button btn = dty switch { "bet" => ui.btnPlay, "draw" => ui.btnDraw, _ => null };
            if (btn == null) return;
            // Only a button the player could press gets fired. Examples are a draw with an invalid
            // selection, which is not interactable, or a bet hidden during another seat's
            // animation. In those cases lastAutoFiredDecisionId is left unchanged.
            if (!btn.gameObject.activeSelf || !btn.interactable) return;
            lastAutoFiredDecisionId = decisionId;
            Debug.Log($"[ActionPanel] AUTO-FIRE {dty} (timer expired): decisionId={decisionId}");
            if (dty == "bet")
            {
                // A timer-driven bet uses the slider's current increment, the same as a click.
                session.RequestBet(sliderCtrl?.ComputeIncrement() ?? 0);
            }
            else if (dty == "draw")
            {
                // Draw reuses the click path, so the five-card limit, the DrawSelectEnd publish
                // and the selection reset all apply.
                OnDrawClicked();
            }
        }
    }
}
