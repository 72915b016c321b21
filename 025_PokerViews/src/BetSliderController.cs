/*
 * Drives the bet-amount slider and its label for the action panel. Bind stores the session and
 * widgets and hooks a value-changed listener that rewrites the label and publishes a
 * BetSliderPreviewChanged event. The panel calls HandleAutoReset and then UpdateVisibility on
 * every update. HandleAutoReset zeroes the slider whenever the decision id changes.
 * UpdateVisibility shows or hides both widgets, keeps the slider maximum equal to MaxBetIncrement,
 * and publishes or clears the preview as the slider appears or disappears. ComputeIncrement's
 * clamped value is the one amount shared by the label, the preview and the panel's bet request.
 */
using Minigame.Shell.Fsm;
using Poker.Adapters;
using Poker.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Views
{
    /// <summary>
    /// PokerActionPanel 専用の BET slider 制御。
    /// 責務は (1) slider/label の bind + value 変更で label と preview を更新、
    /// (2) bet 決定が変わるたびに slider を 0 にリセット、(3) bet 時のみ slider 表示 +
    /// MaxBetIncrement に応じた max/visibility 制御。
    /// </summary>
    public sealed class BetSliderController
    {
        private IGameSession session;
        private Slider amountSlider;
        private TMP_Text amountLabel;
        /// <summary>
        /// Decision id the slider was last zeroed for. It starts empty, so a bet decision whose id
        /// is null or empty does not trigger a reset until a different id arrives.
        /// </summary>
        private string lastBetDecisionId = "";
        /// <summary>
        /// Visibility from the previous UpdateVisibility call. It is used to detect the show and
        /// hide edges, so the preview is published once on show and cleared once on hide.
        /// </summary>
        private bool wasSliderShown;

        public void Bind(IGameSession session, Slider slider, TMP_Text label)
        {
            this.session = session;
            amountSlider = slider;
            amountLabel = label;
            // Bind can run more than once (the panel calls it first with a null session, then with
            // the real one). The listener is re-hooked each time without stacking.
            HookListener();
        }

        /// <summary>session が空でも listener hook を独立に呼べる public API。idempotent。</summary>
        public void HookListener()
        {
            if (amountSlider == null) return;
            // Clearing every runtime listener before adding makes repeated calls leave exactly one
            // handler, so the label and preview update once per value change.
            amountSlider.onValueChanged.RemoveAllListeners();
            amountSlider.onValueChanged.AddListener(_ =>
            {
                RefreshLabel();
                PublishPreview();
            });
        }

        /// <summary>
        /// 要求した増額量（slider 値）を 0..MaxBetIncrement の範囲に収めて返す。
        /// </summary>
        public int ComputeIncrement()
        {
            if (session == null || amountSlider == null) return 0;
            // Mathf.RoundToInt rounds halves to even. For example, a slider value of 7.6 gives 8,
            // and with MaxBetIncrement 5 the clamp returns 5.
            int requested = Mathf.RoundToInt(amountSlider.value);
            int maxAllowed = session.MaxBetIncrement;
            return Mathf.Clamp(requested, 0, maxAllowed);
        }

        public void RefreshLabel()
        {
            if (amountLabel == null || session == null) return;
            int inc = ComputeIncrement();
            // With an increment of 4 and a call of 10, the localized format gets {0}=4 and {1}=10.
            // With a call of 0 the label is just "+4".
            int call = session.ToCallAmount;
            // ToCall > 0 なら call 額込みの文言、0 なら「+X」
            amountLabel.text = call > 0
                ? string.Format(L10n.T("bet_amount_with_call"), inc, call)
                : $"+{inc}";
        }

        /// <summary>
        /// local 即時 feedback として bet 額のプレビューを publish する。
        /// </summary>
        public void PublishPreview()
        {
            if (session == null) return;
            int inc = ComputeIncrement();
            // The preview is the total this seat would put in. For example, a call of 10 plus a
            // slider increment of 4 publishes 14.
            int previewBet = session.ToCallAmount + inc;
            session.EventBus.Publish(new BetSliderPreviewChanged(session.MySeatIndex, previewBet));
        }

        public void ClearPreview()
        {
            if (session == null) return;
            // A preview amount of 0 is the cleared state for this seat.
            session.EventBus.Publish(new BetSliderPreviewChanged(session.MySeatIndex, 0));
        }

        /// <summary>bet 決定が変わるたびに slider を 0 にリセット。</summary>
        public void HandleAutoReset(bool isMyBet)
        {
            if (isMyBet)
            {
                // A null id is normalized to "" so the comparison with lastBetDecisionId always
                // has a string on both sides.
                string decisionId = session.MyDecisionId ?? "";
                if (decisionId != lastBetDecisionId)
                {
                    lastBetDecisionId = decisionId;
                    if (amountSlider != null) amountSlider.value = 0f;
                    // Setting the value only fires onValueChanged if it actually changed. This
                    // explicit refresh covers a slider that was already at 0.
                    RefreshLabel();
                }
            }
            else
            {
                // Leaving the bet decision forgets the id, so the next bet decision resets the
                // slider even if it carries the same id.
                lastBetDecisionId = "";
            }
        }

        /// <summary>
        /// 自分の bet で BET ボタン表示済みかつ MaxBetIncrement が正のときだけ slider を表示する。
        /// </summary>
        public void UpdateVisibility(bool isMyBet, bool betButtonRevealed)
        {
            if (session == null) return;
            bool showSlider = isMyBet && betButtonRevealed && session.MaxBetIncrement > 0;
            // The activeSelf check avoids calling SetActive every update when nothing changed.
            if (amountSlider != null && amountSlider.gameObject.activeSelf != showSlider)
                amountSlider.gameObject.SetActive(showSlider);
            if (amountLabel != null && amountLabel.gameObject.activeSelf != showSlider)
                amountLabel.gameObject.SetActive(showSlider);
            if (showSlider)
            {
                // The maximum is only rewritten when it differs from MaxBetIncrement. A value
                // above the new maximum is pulled down to it; for example, the maximum dropping
                // from 20 to 8 with the slider at 15 leaves 8.
                if (amountSlider != null && (int)amountSlider.maxValue != session.MaxBetIncrement)
                {
                    amountSlider.maxValue = session.MaxBetIncrement;
                    if (amountSlider.value > amountSlider.maxValue)
                        amountSlider.value = amountSlider.maxValue;
                }
                RefreshLabel();
                // 表示開始時は listener が走らないので明示的に publish。
                if (!wasSliderShown) PublishPreview();
            }
            else if (wasSliderShown)
            {
                // This runs only on the update where the slider goes from shown to hidden.
                ClearPreview();
            }
            wasSliderShown = showSlider;
        }
    }
}
