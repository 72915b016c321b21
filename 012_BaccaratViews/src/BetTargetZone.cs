/*
 * One instance sits on each betting zone and is set to Player, Banker or Tie in the inspector. A
 * tap while betting is open caps the selected chip amount at the session's remaining increment for
 * this side. It then requests the bet, publishes a BetPlaceBegin event, starts the chip drop
 * animation and plays a scale pop. Every frame Update rebuilds the bet label from this player's
 * and the other players' bets for the side. It also dims the zone outside betting and pulses the
 * image colour while this side is the winner during Showdown.
 */
using Baccarat.Adapters;
using Baccarat.Adapters.Fsm;
using Baccarat.Logic;
using DG.Tweening;
using Minigame.Shell.Fsm;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Baccarat.Views
{
    /// <summary>
    /// Player / Banker / Tie の bet ゾーン。クリック時に汎用 ChipSelector で選択中の額
    /// を対象側に累積する。Player / Banker / Tie それぞれに配置し inspector で side のみ切替。
    /// 
    /// 視覚挙動：
    ///   - 自分の bet を <see cref="currentBetLabel"/> に「単発 (自分) +追加 (他人累計)」形式で表示
    ///   - Update で permitted=false（Betting 以外）なら CanvasGroup で薄暗くする
    ///   - 勝利サイドだけ <see cref="winPulseColor"/> と base を yoyo 点滅させる（Result 演出と同期）
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class BetTargetZone : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private BaccaratGame game;
        [SerializeField] private ChipSelector chipSelector;
        [Tooltip("(任意) chip 落下演出。配置成立時に PlaceChip を呼ぶ。")]
        [SerializeField] private ChipDropAnimator animator;
        [Tooltip("この領域をタップしたとき bet を置く対象 (Player / Banker / Tie)。")]
        [SerializeField] private BettingSide side;
        [Tooltip("(任意) 現 round の自席 bet 額をリアルタイム表示する TMP_Text。null 可。")]
        [SerializeField] private TMP_Text currentBetLabel;
        [Tooltip("(任意) betting phase 中だけ visible にする CanvasGroup。null なら常時表示。")]
        [SerializeField] private CanvasGroup activeOnlyDuringBetting;
        [Tooltip("betting 不可時 (= 他フェーズ) の CanvasGroup alpha。")]
        [SerializeField, Range(0f, 1f)] private float dimmedAlpha = 0.3f;

        [Header("Win Highlight (勝利サイドを点滅)")]
        [Tooltip("自サイドが勝者の時、zone Image を base ↔ この色で yoyo 点滅させる。")]
        [SerializeField] private Color winPulseColor = new Color(1f, 0.92f, 0.40f, 1f);
        [Tooltip("点滅 1 往復の duration (秒)。")]
        [SerializeField] private float winPulseDuration = 0.50f;

        [Header("Pop Feedback (タップ時のぽよん)")]
        [Tooltip("クリック時の最小スケール倍率。1.0 から一旦縮む。")]
        [SerializeField, Range(0.5f, 1f)] private float popPressedScale = 0.94f;
        [Tooltip("押下フェーズ duration (秒)。")]
        [SerializeField] private float popPressDuration = 0.06f;
        [Tooltip("解放フェーズ duration (秒)。OutBack で 1.0 へバウンドしながら戻る。")]
        [SerializeField] private float popReleaseDuration = 0.32f;
        [Tooltip("OutBack overshoot 強度。8 で約 1.06 倍までピーク (zone は大きいので控えめに)。")]
        [SerializeField] private float popBackOvershoot = 6f;

        private Image image;
        private Color baseColor = Color.white;
        /// <summary>
        /// The base colour is captured once and lazily, so a later capture cannot record the pulse
        /// colour in the middle of a tween.
        /// </summary>
        private bool baseColorCaptured;
        private bool winFxOn;

        private Vector3 baseScale = Vector3.one;
        /// <summary>
        /// The scale is captured on the first pop, so repeated pops never compound the shrink.
        /// </summary>
        private bool baseScaleCaptured;

        private void Awake()
        {
            if (game == null) game = FindAnyObjectByType<BaccaratGame>();
            if (chipSelector == null) chipSelector = FindAnyObjectByType<ChipSelector>();
            if (animator == null) animator = FindAnyObjectByType<ChipDropAnimator>();
            image = GetComponent<Image>();
            // raycastTarget is forced on so the Image can receive the clicks that OnPointerClick
            // handles.
            if (image != null) image.raycastTarget = true;
        }

        private void CaptureBaseColor()
        {
            if (baseColorCaptured) return;
            if (image == null) image = GetComponent<Image>();
            if (image == null) return;
            baseColor = image.color;
            baseColorCaptured = true;
        }

        public void OnPointerClick(PointerEventData _)
        {
            var s = game != null ? game.Session : null;
            if (s == null) return;
            if (!s.IsBettingOpen) return;
            if (chipSelector == null) return;
            // 限度額控えめ: 配置上限残りを超える額は黙って丸める。0（満額）なら置かない。
            int amt = Mathf.Min(chipSelector.SelectedAmount, s.MaxBetIncrement(side));
            if (amt <= 0) return;
            s.RequestBetPlace(side, amt);
            // チップ予測演出用: 未確定の配置意図を EventBus に流す（本人のみ、確定値とは分離／予測は状態を持たない）
            if (game != null) game.EventBus?.Publish(new BetPlaceBegin(0, side, amt));
            // The drop animation uses the selected chip's image even when the amount was capped.
            if (animator != null) animator.PlaceChip(side, chipSelector.SelectedImage);
            PlayPop();
        }

        /// <summary>タップ時の「ぽよん」: 一瞬縮んで OutBack で 1.0 へバウンドしながら戻る。再生前に既存の scale tween を kill する。</summary>
        private void PlayPop()
        {
            if (!baseScaleCaptured)
            {
                baseScale = transform.localScale;
                baseScaleCaptured = true;
            }
            // Killing the transform's tweens and snapping back to the base scale makes each new
            // pop start from full size, not from a half-finished shrink.
            transform.DOKill();
            transform.localScale = baseScale;
            // SetTarget lets the DOKill above find this sequence, and SetLink ties the sequence's
            // lifetime to the GameObject.
            var seq = DOTween.Sequence().SetTarget(transform).SetLink(gameObject);
            seq.Append(transform.DOScale(baseScale * popPressedScale, popPressDuration).SetEase(Ease.OutQuad));
            // With the defaults, the zone shrinks to 0.94x in 0.06 s, then returns over 0.32 s
            // with an OutBack overshoot of 6.
            seq.Append(transform.DOScale(baseScale, popReleaseDuration).SetEase(Ease.OutBack, popBackOvershoot));
        }

        private void Update()
        {
            var fsm = game != null ? game.Fsm : null;
            var s = game != null ? game.Session : null;
            // The winner is judged only in the FSM's Showdown phase; SetEditorPreview also accepts
            // Intermission.
            bool isResultPhase = game != null && fsm != null && fsm.CurrentPhase == RoundPhase.Showdown;
            bool isWinner = isResultPhase && s != null && IsWinningSide(s.WinningSide, side);

            UpdateBetLabel(s);
            UpdateDimming(s, isWinner);
            UpdateWinHighlight(isWinner);
        }

        /// <summary>side と winningSide の一致を判定。</summary>
        private static bool IsWinningSide(WinningSide w, BettingSide side) =>
            (w == WinningSide.Player && side == BettingSide.Player) ||
            (w == WinningSide.Banker && side == BettingSide.Banker) ||
            (w == WinningSide.Tie && side == BettingSide.Tie);

        /// <summary>
        /// 勝者サイドの zone を <see cref="winPulseColor"/> で yoyo 点滅。
        /// 敗者・非 Result phase は base 色に戻して点滅を停止。Result 中の新ラウンド切替時の色残りも引き戻す。
        /// </summary>
        private void UpdateWinHighlight(bool isWinner)
        {
            // Work happens only when the winner state changes, so the infinite tween is not
            // restarted every frame.
            if (isWinner == winFxOn) return;
            winFxOn = isWinner;

            if (image == null) return;
            CaptureBaseColor();

            // Running colour tweens are killed before starting a new pulse or restoring the base
            // colour.
            image.DOKill();
            if (isWinner)
            {
                // The tween runs from the current colour to winPulseColor and loops forever as a
                // yoyo, so each leg takes winPulseDuration.
                DOTween.To(
                    () => image.color,
                    c => image.color = c,
                    winPulseColor,
                    winPulseDuration)
                    .SetEase(Ease.InOutSine)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetTarget(image)
                    .SetLink(gameObject);
            }
            else
            {
                image.color = baseColor;
            }
        }

        /// <summary>
        /// Editor 専用: Play 前のシーンビューで実プレイ時に近い CanvasGroup / 勝利点滅を見せるための手動プレビュー用 API。
        /// Editor の主 Update 経路は触らない。
        /// </summary>
        public void SetEditorPreview(RoundPhase phase, WinningSide winningSide)
        {
            if (image == null) image = GetComponent<Image>();
            CaptureBaseColor();

            bool isResultWin = IsWinningSide(winningSide, side) && (phase == RoundPhase.Showdown || phase == RoundPhase.Intermission);
            bool isBettingPhase = phase == RoundPhase.Betting;

            if (activeOnlyDuringBetting != null)
            {
                activeOnlyDuringBetting.alpha = (isBettingPhase || isResultWin) ? 1f : dimmedAlpha;
                activeOnlyDuringBetting.interactable = isBettingPhase;
                activeOnlyDuringBetting.blocksRaycasts = isBettingPhase;
            }

            UpdateWinHighlight(isResultWin);

            // When the preview is not a win, the base colour and winFxOn are forced even if
            // UpdateWinHighlight returned early.
            if (!isResultWin)
            {
                image.DOKill();
                if (image != null) image.color = baseColor;
                winFxOn = false;
            }
        }

        private void UpdateBetLabel(IGameSession s)
        {
            if (currentBetLabel == null) return;
            // betting 中も「単発 (自分) +追加 (他人累計)」形式で表示する
            // （例: "50 +900"、自分の bet が無ければ "+100"）。他人の bet が無ければ自分の額のみ。
            int self = s == null ? 0 : (side == BettingSide.Player ? s.BetPlayer : side == BettingSide.Banker ? s.BetBanker : side == BettingSide.Tie ? s.BetTie : 0);
            int others = 0;
            if (s != null)
            {
                var otherPlayers = s.OtherPlayers;
                // others adds up the same side's bet from every other player and skips null
                // entries.
                for (int i = 0; i < otherPlayers.Count; i++)
                {
                    var o = otherPlayers[i];
                    if (o == null) continue;
                    int v = side == BettingSide.Player ? o.BetPlayer : side == BettingSide.Banker ? o.BetBanker : side == BettingSide.Tie ? o.BetTie : 0;
                    others += v;
                }
            }
            // Examples: self 50 and others 900 give "50 +900"; self 0 and others 100 give "+100";
            // both 0 give an empty label.
            currentBetLabel.text = (self > 0 && others > 0) ? $"{self} +{others}" : self > 0 ? self.ToString() : others > 0 ? $"+{others}" : string.Empty;
        }

        private void UpdateDimming(IGameSession s, bool isWinner)
        {
            if (activeOnlyDuringBetting == null) return;
            // Dimming follows the session's IsBettingOpen, not the FSM phase.
            bool allow = s != null && s.IsBettingOpen;
            // 勝利 zone は ResultPhase 中も暗くしない
            activeOnlyDuringBetting.alpha = (allow || isWinner) ? 1f : dimmedAlpha;
            activeOnlyDuringBetting.blocksRaycasts = allow;
            activeOnlyDuringBetting.interactable = allow;
        }
    }
}
