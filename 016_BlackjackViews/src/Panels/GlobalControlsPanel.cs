/*
 * Manages an always-available exit control for a bound IGameSession: Bind hooks the exit button's
 * click to a feedback and a session exit request and activates the listed scene objects. Update
 * then shows the button and makes it clickable only during the Betting phase. Unbind, which also
 * runs from OnDestroy and at the start of Bind, removes all of the button's runtime listeners and
 * drops the session.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;

namespace Blackjack.Views.Panels
{
    /// <summary>
    /// 常時表示の操作パネル（戻る / 退出ボタン等）。Scene 側で指定した spacing で固定配置。
    /// LeaveButton は他のボタンと重ならないよう、別 Panel として親で配置を確保する。
    /// </summary>
    public sealed class GlobalControlsPanel : MonoBehaviour, IGamePanel
    {
        [SerializeField] private Button exitButton;
        [SerializeField] private MMF_Player exitClickFeedbacks;

        [Tooltip("ゲーム開始時に SetActive(true) するだけの常時表示オブジェクト群。\n"
               + "(LanguageSwitcherButton 等、Start/Awake を確実に走らせたいが\n"
               + "シーン上では inactive にしたいもの)")]
        [SerializeField] private GameObject[] alwaysActiveObjects;

        private IGameSession session;

        public void Bind(IGameSession session)
        {
            Unbind();
            this.session = session;
            // Calling Unbind first means repeated Bind calls never stack duplicate OnExit
            // handlers.
            if (exitButton != null) exitButton.onClick.AddListener(OnExit);
            ActivateAlwaysOnObjects();
        }

        private void ActivateAlwaysOnObjects()
        {
            if (alwaysActiveObjects == null) return;
            for (int i = 0; i < alwaysActiveObjects.Length; i++)
            {
                var go = alwaysActiveObjects[i];
                // Objects are only ever activated here, never deactivated, and null entries are
                // skipped.
                if (go != null && !go.activeSelf) go.SetActive(true);
            }
        }

        public void Unbind()
        {
            if (exitButton != null) exitButton.onClick.RemoveAllListeners();
            session = null;
        }

        private void OnDestroy()
        {
            Unbind();
        }

        private void OnExit()
        {
            FeedbackGate.Play(exitClickFeedbacks);
            // The feedback plays even when no session is bound; only the exit request depends on
            // one.
            session?.RequestExit();
        }

        private void Update()
        {
            if (session == null) return;
            // 退出ボタンは Betting 中のみ表示・操作可能。
            // 他フェーズでは完全に非表示（操作ボタンが現れていない状態でボタンが中途半端に残ると誤押下を招くため）。
            bool showExit = session.Phase == GamePhase.Betting;
            SetVisible(exitButton, showExit);
            // Interactable follows the same flag, independently of whether ButtonShowHide or
            // SetActive handles the hiding.
            SetActable(exitButton, showExit);
        }

        // ButtonShowHide があればその SetVisible に委譲（fire-and-forget Coroutine race 回避）、
        // なければ activeSelf 直接操作。
        private static void SetVisible(Button b, bool visible)
        {
            if (b == null) return;
            var sh = b.GetComponent<ButtonShowHide>();
            if (sh != null)
            {
                sh.SetVisible(visible);
                return;
            }
            if (b.gameObject.activeSelf != visible) b.gameObject.SetActive(visible);
        }

        private static void SetActable(Button b, bool actable)
        {
            if (b != null) b.interactable = actable;
        }
    }
}
