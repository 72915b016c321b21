/*
 * Runs the continue-or-leave choice during an intermission. OnBind looks up the panel's children
 * once and hooks up the buttons. ContinueChoiceBegin shows the panel and starts a countdown that
 * fills a bar down to empty. A click on continue, a timeout, or a click on exit all go through
 * Teardown, which stops the countdown, hides the panel and restores the top-bar exit button.
 * Continue and timeout publish ContinueChoiceEnd, and exit hands control to ReversiExitFlow. The
 * active flag makes sure one showing is closed only once.
 */
using System;
using System.Collections;
using Reversi.Adapters.Fsm;
using UnityEngine;
using UnityEngine.UI;

namespace Reversi.Views
{
    /// <summary>
    /// 中断中の継続/退出選択。Canvas/Game/ContinuePanel を表示し、猶予秒数が過ぎたら継続扱いにする。
    /// 退出は <see cref="ReversiExitFlow.RequestExit"/> へ委譲する。
    /// 選択中は左上の退出ボタンを隠し、終了時に戻す。
    /// </summary>
    public sealed class IntermissionContinueChoiceStateComponent : StateComponentBase
    {
        [Tooltip("選択猶予秒数。server の INTERMISSION_READY_FALLBACK_MS (12s) より短いこと。")]
        [SerializeField]
        private float choiceDurationSec = 10f;

        private CanvasGroup panelGroup;
        private Button continueButton;
        private Button exitButton;
        private Image barFill;
        private GameObject topBarExitButton;
        private Coroutine countdown;
        /// <summary>
        /// Set by Show and cleared by Teardown. It blocks late clicks and makes the End handler
        /// skip a second teardown.
        /// </summary>
        private bool active;
        /// <summary>
        /// True only when Show hid the top-bar button, so Teardown re-shows nothing it did not
        /// hide.
        /// </summary>
        private bool exitButtonWasHidden;

        protected override void OnBind()
        {
            GameObject panel = GameObject.Find("Canvas/Game/ContinuePanel");
            if (panel != null)
            {
                this.panelGroup = panel.GetComponent<CanvasGroup>();
                // A missing child leaves its field null, and every later use checks for null.
                this.continueButton = panel.transform.Find("ContinueButton")?.GetComponent<Button>();
                this.exitButton = panel.transform.Find("ExitChoiceButton")?.GetComponent<Button>();
                this.barFill = panel.transform.Find("TimeBar/Fill")?.GetComponent<Image>();

                if (this.continueButton != null)
                {
                    this.continueButton.onClick.AddListener(this.OnContinueClicked);
                }

                if (this.exitButton != null)
                {
                    this.exitButton.onClick.AddListener(this.OnExitClicked);
                }
            }
            else
            {
                Debug.LogWarning("[ContinueChoice] Canvas/Game/ContinuePanel が見つかりません (即 End skip で進行は継続)。");
            }

            this.topBarExitButton = GameObject.Find("Canvas/Game/TopBar/ExitButton");

            // The panel starts hidden, before any Begin event arrives.
            this.SetPanelVisible(false);

            this.Subscribe<ContinueChoiceBegin>(_ => this.Show());
            this.Subscribe<ContinueChoiceEnd>(_ =>
            {
                // After a click or a timeout, Teardown has already cleared active, so the End
                // event published there does not tear down a second time.
                if (this.active)
                {
                    this.Teardown();
                }
            });
        }

        /// <summary>
        /// 選択パネルを表示してカウントダウンを始める。プレイヤーならボタンを表示し、観戦者には表示しない。
        /// </summary>
        private void Show()
        {
            // With no panel, End is published at once. Because active is still false, this
            // component's own End handler does nothing.
            if (this.panelGroup == null)
            {
                // パネル欠落時は即終了して進行を止めない。
                this.Bus.Publish(new ContinueChoiceEnd());
                return;
            }

            this.active = true;
            // A null session or MyColor 0 means a spectator. Spectators get no buttons, but the
            // panel and bar still show, and the timeout still ends the choice.
            bool isPlayer = (this.Session?.MyColor ?? 0) != 0;
            if (this.continueButton != null)
            {
                this.continueButton.gameObject.SetActive(isPlayer);
            }

            if (this.exitButton != null)
            {
                this.exitButton.gameObject.SetActive(isPlayer);
            }

            this.exitButtonWasHidden = false;
            if (isPlayer && this.topBarExitButton != null)
            {
                // 選択中は左上の退出ボタンが二重表示になるため非表示にする。
                this.topBarExitButton.SetActive(false);
                this.exitButtonWasHidden = true;
            }

            if (this.barFill != null)
            {
                this.barFill.fillAmount = 1f;
            }

            this.SetPanelVisible(true);
            // The countdown starts only after the panel is visible and the bar is full.
            this.countdown = this.StartCoroutine(this.Countdown());
        }

        private IEnumerator Countdown()
        {
            float remain = this.choiceDurationSec;
            while (remain > 0f)
            {
                remain -= Time.deltaTime;
                if (this.barFill != null)
                {
                    // For example, with 10 s of choice time and 2.5 s left, the fill is 0.25. Once
                    // the time overshoots past zero, the clamp keeps the fill at 0.
                    this.barFill.fillAmount = Mathf.Clamp01(remain / this.choiceDurationSec);
                }

                yield return null;
            }

            // Cleared before OnContinueClicked, so Teardown does not stop the coroutine that is
            // running this very code.
            this.countdown = null;
            this.OnContinueClicked();
        }

        private void OnContinueClicked()
        {
            if (!this.active)
            {
                return;
            }

            this.Teardown();
            // ContinueChoiceEnd is published only while the session phase name is "intermission".
            // Otherwise the panel is only torn down.
            if (this.Session?.PhaseName == "intermission")
            {
                this.Bus.Publish(new ContinueChoiceEnd());
            }
        }

        private void OnExitClicked()
        {
            if (!this.active)
            {
                return;
            }

            this.Teardown();
            // The exit flow is looked up in the scene at click time. The panel is already torn
            // down either way.
            ReversiExitFlow flow = FindFirstObjectByType<ReversiExitFlow>();
            if (flow != null)
            {
                flow.RequestExit();
            }
            else
            {
                Debug.LogWarning("[ContinueChoice] ReversiExitFlow が見つかりません — 退出できません。");
            }
        }

        /// <summary>
        /// カウントダウンを止めてパネルを隠し、隠した退出ボタンを戻す。
        /// </summary>
        private void Teardown()
        {
            this.active = false;
            if (this.countdown != null)
            {
                this.StopCoroutine(this.countdown);
                this.countdown = null;
            }

            this.SetPanelVisible(false);
            if (this.exitButtonWasHidden && this.topBarExitButton != null)
            {
                this.topBarExitButton.SetActive(true);
            }

            this.exitButtonWasHidden = false;
        }

        private void SetPanelVisible(bool visible)
        {
            if (this.panelGroup == null)
            {
                return;
            }

            // Hiding uses alpha and the raycast flags, not SetActive, so the panel object stays
            // active while hidden.
            this.panelGroup.alpha = visible ? 1f : 0f;
            this.panelGroup.interactable = visible;
            this.panelGroup.blocksRaycasts = visible;
        }
    }
}
