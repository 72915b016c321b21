/*
 * Drives the betting UI for one bound session: each frame Update decides from the session's phase
 * and lock flag whether the local player may still bet, shows or hides the seven buttons, enables
 * chip buttons by remaining chips and publishes reveal and lock events on transitions. Clicks go
 * to the session (PlaceBet, ClearBet, ConfirmBet) and play a feedback. Chip clicks also start a
 * cosmetic chain: a sprite copy drops and bounces, then may slide into a sink, where it is
 * destroyed and a per-amount stack rises one step. Bind must run first, because Update does
 * nothing without a session.
 */
using Blackjack.Adapters;
using Blackjack.Logic;
using DG.Tweening;
using Minigame.Shell.Fsm;
using Minigame.Shell.Settings;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Blackjack.Views.Panels
{
    /// <summary>
    /// ベットボタン群 (bet1 / bet5 / bet10 / bet25 / bet50 / clearBet / confirmBet) を
    /// GameSession に橋渡しするパネル。Phase == Betting かつ自分が BetLocked でない時に Show。
    /// </summary>
    public sealed class BettingPanel : MonoBehaviour, IGamePanel
    {
        /// <summary>
        /// Update keeps this object active on every frame once a session is bound, so per-button
        /// visibility is left to SetVisible rather than to this root.
        /// </summary>
        [Tooltip("BettingGroup GameObject (Phase==Betting && !BetLocked で SetActive)")]
        [SerializeField] private GameObject panelRoot;

        [Header("Bet Buttons")]
        [SerializeField] private Button bet1Button;
        [SerializeField] private Button bet5Button;
        [SerializeField] private Button bet10Button;
        [SerializeField] private Button bet25Button;
        [SerializeField] private Button bet50Button;
        [SerializeField] private Button clearBetButton;
        /// <summary>
        /// Update makes this clickable only while CurrentBet is at least 1. The click only asks the
        /// session to lock, and the buttons hide once the session reports BetLocked.
        /// </summary>
        [Tooltip(
            "ベット確定ボタン。ベット中 (Phase==Betting && !BetLocked) かつ CurrentBet>=1 の時に表示。\n" +
            "10秒タイムアウトでも自動確定するが、早出ししたいプレイヤーのために手動 Lock を提供する。\n" +
            "押下後は server から betLocked=true が伝播 → inBet=false になりチップボタン群と一緒に隠れる。")]
        [SerializeField] private Button confirmBetButton;

        [Header("Feedbacks")]
        [SerializeField] private MMF_Player chipClickFeedbacks;
        [SerializeField] private MMF_Player clearClickFeedbacks;
        [SerializeField] private MMF_Player confirmClickFeedbacks;

        [Header("Chip Drop Animation")]
        [SerializeField, Tooltip("クリック時にチップが落下する目標位置 (RectTransform)。null なら演出スキップ。")]
        private RectTransform chipDropTarget;
        [SerializeField, Tooltip("落下開始位置のオフセット (target からの相対 anchored position、Y を正値で上から)")]
        private Vector2 chipDropStartOffset = new Vector2(0f, 400f);
        [SerializeField, FormerlySerializedAs("chipScaleFactor"),
         Tooltip("落下開始時のチップ【Start】スケール倍率 (1 = ボタン原寸、0.4 = 4 割サイズで開始)。")]
        private float chipScaleFactorStart = 0.4f;
        [SerializeField,
         Tooltip("ワンバンド着地時の【End】スケール倍率。Start からこの値へ落下と同 duration で補間。Start と同じなら見た目変化なし。")]
        private float chipScaleFactorEnd = 0.4f;
        /// <summary>
        /// insideUnitCircle gives a point within radius 1, so with 50 each landing point lies
        /// within 50 canvas units of chipDropTarget. This scatters repeated clicks of the same
        /// amount.
        /// </summary>
        [SerializeField, Tooltip("ランダム配置の半径 (target を中心とした円内)")]
        private float chipRandomRadius = 50f;
        [SerializeField, Tooltip("落下アニメ duration (秒)")]
        private float chipDropDuration = 0.5f;
        /// <summary>
        /// Appended as an interval before the sink move only when it is greater than zero, so zero
        /// or negative values both mean an immediate sink.
        /// </summary>
        [SerializeField, Tooltip("ワンバンド完了から吸い込み開始までの待機 (秒)。0 なら即吸い込み。")]
        private float chipSinkDelay = 0.05f;
        [SerializeField, Tooltip("吸い込みアニメ duration (秒)")]
        private float chipSinkDuration = 0.4f;
        [SerializeField, Tooltip("吸い込み Ease type (DOTween)")]
        private Ease chipSinkEase = Ease.InQuad;

        /// <summary>
        /// A Transform is the only thing a chip needs in order to sink. If both the per-amount
        /// field and this fallback are null, the chip stays where it landed until ClearPlacedChips
        /// destroys it, and no stack grows.
        /// </summary>
        [Header("Chip Sink (吸い込み演出 - legacy / fallback)")]
        [SerializeField, Tooltip(
            "ワンバンド着地後にチップが吸い込まれる先 (legacy / fallback)。\n" +
            "下の chipSinkTarget1/5/10/25/50 が未設定のチップ額に使われる。\n" +
            "・RectTransform を渡せば同 Canvas の anchored を使用。\n" +
            "・World Space の Transform を渡せば Camera 経由で Canvas 座標に変換。\n" +
            "・null なら吸い込みなし (= 着地後その場に残って ClearPlacedChips を待つ)。")]
        private Transform chipSinkTarget;

        [Header("Chip Sink Targets (per denomination)")]
        [SerializeField, Tooltip("チップ額 1 専用の吸い込み先。null なら fallback の chipSinkTarget を使用。")]
        private Transform chipSinkTarget1;
        [SerializeField, Tooltip("チップ額 5 専用の吸い込み先。null なら fallback の chipSinkTarget を使用。")]
        private Transform chipSinkTarget5;
        [SerializeField, Tooltip("チップ額 10 専用の吸い込み先。null なら fallback の chipSinkTarget を使用。")]
        private Transform chipSinkTarget10;
        [SerializeField, Tooltip("チップ額 25 専用の吸い込み先。null なら fallback の chipSinkTarget を使用。")]
        private Transform chipSinkTarget25;
        [SerializeField, Tooltip("チップ額 50 専用の吸い込み先。null なら fallback の chipSinkTarget を使用。")]
        private Transform chipSinkTarget50;

        /// <summary>
        /// Stacks grow only when a chip finishes sinking, so a stack object has no effect for an
        /// amount whose sink target resolves to null.
        /// </summary>
        [Header("Chip Stack (legacy / fallback)")]
        [SerializeField, Tooltip(
            "legacy / fallback: 下の chipStackObject1/5/10/25/50 が未設定のチップ額に使われる。\n" +
            "PlayerHand 配下にある積み上げ表現用 3D オブジェクトを Inspector で指定。\n" +
            "null なら積み上げ演出なし。CLEAR / ベットフェーズ離脱時に base Y に戻る。")]
        private Transform chipStackObject;

        [Header("Chip Stacks (per denomination)")]
        [SerializeField, Tooltip("チップ額 1 専用の積み上げ ChipObject。null なら fallback の chipStackObject を使用。")]
        private Transform chipStackObject1;
        [SerializeField, Tooltip("チップ額 5 専用の積み上げ ChipObject。null なら fallback の chipStackObject を使用。")]
        private Transform chipStackObject5;
        [SerializeField, Tooltip("チップ額 10 専用の積み上げ ChipObject。null なら fallback の chipStackObject を使用。")]
        private Transform chipStackObject10;
        [SerializeField, Tooltip("チップ額 25 専用の積み上げ ChipObject。null なら fallback の chipStackObject を使用。")]
        private Transform chipStackObject25;
        [SerializeField, Tooltip("チップ額 50 専用の積み上げ ChipObject。null なら fallback の chipStackObject を使用。")]
        private Transform chipStackObject50;

        [Header("Chip Stack Animation (shared across denominations)")]
        [SerializeField, Tooltip(
            "チップ 0 枚時のローカル Y 座標 (デフォルト 0.61)。\n" +
            "全 ChipObject_N が同じ baseline に並ぶ前提。違う Y にしたい場合は要相談。")]
        private float chipStackBaseY = 0.61f;
        [SerializeField, Tooltip("チップ 1 枚積み上げで増えるローカル Y (デフォルト 0.02)。")]
        private float chipStackYPerChip = 0.02f;
        /// <summary>
        /// Caps the target Y. With base 0.61 and 0.02 per chip, 19 chips give 0.99 and the 20th
        /// would give 1.01, so it stays at 1.0 from then on.
        /// </summary>
        [SerializeField, Tooltip("ローカル Y の上限。これ以上は積み上げない (デフォルト 1.0 ≒ 約 19 枚)。")]
        private float chipStackMaxY = 1f;
        [SerializeField, Tooltip("Y 変化アニメの duration (秒)。0 なら即時切替。")]
        private float chipStackTweenDuration = 0.15f;
        [SerializeField, Tooltip("Y 変化アニメの Ease type (DOTween)。")]
        private Ease chipStackEase = Ease.OutBack;

        // 連打で重なっても ClearBet 時に片付けられるように List で追跡する。
        private readonly System.Collections.Generic.List<GameObject> placedChips
            = new System.Collections.Generic.List<GameObject>();

        // 各 ChipObject の現在チップ枚数を追跡。吸い込み完了ごとに +1 → 目標 Y を計算して DOTween。
        private readonly System.Collections.Generic.Dictionary<Transform, int> chipStackCounts
            = new System.Collections.Generic.Dictionary<Transform, int>();

        /// <summary>
        /// Null until Bind and again after Unbind. Update, UpdateButtonReadyAck and the click
        /// handlers all check it or use null-conditional calls.
        /// </summary>
        private IGameSession session;
        /// <summary>
        /// The inBet value from the previous frame. Rising and falling edges are detected by
        /// comparing it with the current frame, so it must be updated before Update's early return.
        /// </summary>
        private bool prevInBet;
        // ベットボタン群の reveal-begin を出した瞬間 true にして、reveal-end を 1 度だけ publish する。
        // 連続 Update で重複発火しないための single-shot ガード。Bind で reset。
        private bool openBetButtonsReveal;
        // BetLockBegin を 1 度だけ publish する single-shot ガード。
        // 自分 confirm と他者 lock 伝搬の 2 経路で重複発火を防ぐ。Bind / ベット開始時に reset。
        private bool lockBeginPublished;
        // bet1 ボタンの ButtonShowHide。IsFullyShown を ack 送出の条件に使う。
        private ButtonShowHide _bet1ButtonShowHide;
        private BlackjackEventBus bus;
        /// <summary>
        /// Owns the decision to send the bet-ready ack. Tick is called each betting frame and Reset
        /// on Unbind, so a new binding starts with no pending state.
        /// </summary>
        private readonly ButtonReadyAcker _acker = new ButtonReadyAcker(ButtonReadyAcker.DefaultWatchdogSec);
        /// <summary>
        /// Built in Bind so that sending the ack also closes an open reveal. UpdateButtonReadyAck
        /// falls back to session.SendButtonReady when this is null.
        /// </summary>
        private System.Action<string> _sendAckAndPublish;

        /// <summary>
        /// チップがクリックされたら source.sprite を複製した image を chipDropTarget 周辺の
        /// ランダム位置の上方オフセットに spawn し、着地位置までワンバンドで落とす。
        /// spawn 時に placedChips に register し、吸い込み完了か ClearBet まで残す。
        /// </summary>
        private bool SpawnChipDrop(int amount, Button source)
        {
            // Returning false tells OnChipClick to publish BetChipAddEnd itself, so every
            // BetChipAddBegin still gets a matching End when no animation runs.
            if (chipDropTarget == null || source == null) return false;

            var sourceImg = source.GetComponent<Image>();
            // The copy reuses the button's sprite and color, so a button without an Image or
            // sprite cannot produce a flying chip.
            if (sourceImg == null || sourceImg.sprite == null) return false;

            // この額に対する sink 先 / 積み上げ ChipObject を確定する。
            // null でも後段で null 許容処理するため、ここで Spawn 自体は止めない。
            var sinkTarget = ResolveSinkTarget(amount);
            var stackObject = ResolveStackObject(amount);

            var go = new GameObject(
                "FlyChip_" + source.name,
                typeof(RectTransform),
                typeof(Image));
            // Parenting under the drop target's parent makes anchoredPosition share the drop
            // target's space, which is why finalPos can be computed from
            // chipDropTarget.anchoredPosition.
            go.transform.SetParent(chipDropTarget.parent, false);

            var rt = go.GetComponent<RectTransform>();
            // The cast assumes the button sits on a RectTransform, which holds for uGUI buttons.
            // The copy matches the button's size before scaling.
            rt.sizeDelta = ((RectTransform)source.transform).sizeDelta;

            var img = go.GetComponent<Image>();
            img.sprite = sourceImg.sprite;
            img.color = sourceImg.color;
            // Keeps the flying copy from blocking clicks on the buttons underneath.
            img.raycastTarget = false;

            // Example: chipDropTarget at (0, 0) with a random offset of (20, -30) lands at (20,
            // -30) and starts at (20, 370) with the default offset.
            Vector2 random = Random.insideUnitCircle * chipRandomRadius;
            Vector2 finalPos = chipDropTarget.anchoredPosition + random;
            Vector2 startPos = finalPos + chipDropStartOffset;
            rt.anchoredPosition = startPos;
            // ワンバンド開始時は chipScaleFactorStart で spawn し、
            // 着地までに chipScaleFactorEnd へ DOTween する。
            // Start と End を同値にすれば見た目変化なし。
            rt.localScale = Vector3.one * chipScaleFactorStart;

            // Registered before any tween starts, so a clear during the fall or the sink still
            // finds and destroys this object.
            placedChips.Add(go);

            // ワンバンド着地 = BetChipAddEnd の publish。
            // OnKill は Tween が完了せず破棄された場合 (Clear による Destroy やシーン遷移) でも
            // End を確実に発火させるために張っておく。publishEndOnce でガードされ二重 publish は起きない。
            bool endPublished = false;
            // A local flag per chip. OnComplete and OnKill both call this, and the flag ensures at
            // most one BetChipAddEnd for this spawn.
            System.Action publishEndOnce = () =>
            {
                if (endPublished) return;
                endPublished = true;
                bus?.Publish(new BetChipAddEnd(amount));
            };

            // SetLink(go) kills this tween when the copy is destroyed, for example by
            // ClearPlacedChips. OnKill then still publishes End.
            DOTween.To(
                    () => rt.anchoredPosition,
                    v => rt.anchoredPosition = v,
                    finalPos,
                    chipDropDuration)
                .SetEase(Ease.OutBounce)
                .SetLink(go)
                .OnComplete(() =>
                {
                    // ワンバンド完了を起点に吸い込みアニメへ遷移する。Sink 先が未指定なら
                    // 吸い込みをスキップしてチップはそのまま placedChips に残す (= Clear で破棄)。
                    publishEndOnce();
                    // No sink target means the chip stays in placedChips. The go check covers an
                    // object destroyed between the tween's last update and completion.
                    if (sinkTarget == null || go == null) return;
                    PlayChipSink(go, rt, sinkTarget, stackObject);
                })
                .OnKill(() =>
                {
                    // OnComplete は「時間到達で完了」した時しか呼ばれない。
                    // OnKill は完了の有無に関わらず発火するためここでも End を保証する。
                    publishEndOnce();
                });

            // 落下と同 duration で End 倍率へ補間 (chipScaleFactorStart と同値ならアニメは残るが見た目変化なし)。
            // SetLink(go) で Destroy 時に Tween も破棄される。
            rt.DOScale(Vector3.one * chipScaleFactorEnd, chipDropDuration)
                .SetEase(Ease.OutBounce)
                .SetLink(go);

            // A true result means the End event is owned by the tween callbacks above.
            return true;
        }

        /// <summary>
        /// ワンバンド着地後に spawn 済み <paramref name="ghost"/> を sinkTarget の位置へ移動させ、
        /// 終了時に Destroy + ChipStack +1 を行う。
        /// </summary>
        private void PlayChipSink(GameObject ghost, RectTransform ghostRt,
            Transform sinkTarget, Transform stackObject)
        {
            // Computed once when the sink starts, so later movement of the target during the sink
            // is not followed.
            Vector2 sinkLocalPos = ResolveCanvasLocalPos(sinkTarget, ghostRt);

            // Linked to the ghost, so destroying it mid-sink kills the sequence and skips
            // OnComplete. A cleared chip therefore never adds to a stack.
            Sequence seq = DOTween.Sequence().SetLink(ghost);
            if (chipSinkDelay > 0f) seq.AppendInterval(chipSinkDelay);
            seq.Append(DOTween.To(
                () => ghostRt.anchoredPosition,
                v => ghostRt.anchoredPosition = v,
                sinkLocalPos,
                chipSinkDuration).SetEase(chipSinkEase));

            // Only a finished sink removes the chip from placedChips. Each completed chip adds
            // exactly one step to its resolved stack.
            seq.OnComplete(() =>
            {
                if (ghost == null) return;
                placedChips.Remove(ghost);
                Destroy(ghost);
                GrowChipStackByOne(stackObject);
            });
        }

        /// <summary>
        /// 指定 ChipObject の現在 Y が base から 1 段上がるように ChipObject を +1 する
        /// （DOTween で Y 変化を補間）。chipStackMaxY を超えない。
        /// stackObject が null なら no-op（積み上げ表現未設定の Inspector でも安全）。
        /// 各 ChipObject 独立の枚数を <see cref="chipStackCounts"/> で保持し、
        /// 目標 Y は Transform の枚数 × settings の base / perChip から常に直接計算する（累算誤差なし）。
        /// </summary>
        private void GrowChipStackByOne(Transform stackObject)
        {
            // A null stack object still lets the sink finish and destroy the chip. Only the stack
            // growth is skipped.
            if (stackObject == null) return;

            // Counts are keyed by Transform. The 1 and 5 amounts both resolving to the fallback
            // object share a single count and stack.
            if (!chipStackCounts.TryGetValue(stackObject, out int count)) count = 0;
            count++;
            chipStackCounts[stackObject] = count;

            // 1 枚目以降から可視化。
            if (!stackObject.gameObject.activeSelf) stackObject.gameObject.SetActive(true);

            // Computed from the stored count rather than the current Y. The third chip with
            // defaults targets 0.61 + 0.06 = 0.67 even if an earlier tween was interrupted.
            float targetY = Mathf.Min(chipStackBaseY + chipStackYPerChip * count, chipStackMaxY);
            // Stops any running Y tween without jumping to its end, so rapid sinks start each new
            // tween from the current height.
            stackObject.DOKill(complete: false);
            if (chipStackTweenDuration <= 0f)
            {
                var pos = stackObject.localPosition;
                stackObject.localPosition = new Vector3(pos.x, targetY, pos.z);
            }
            else
            {
                stackObject.DOLocalMoveY(targetY, chipStackTweenDuration, false)
                    .SetEase(chipStackEase)
                    .SetLink(stackObject.gameObject);
            }
        }

        /// <summary>
        /// CLEAR / ベットフェーズ離脱時に全 ChipObject の枚数カウンタをリセットし、
        /// 全 stack を base Y 即時リセットしつつ非表示に戻す。
        /// </summary>
        private void ResetChipStack()
        {
            // Clearing the counts alone would leave raised objects visible, so each configured
            // object is also reset. A Transform listed twice is simply reset twice.
            chipStackCounts.Clear();
            ResetSingleStack(chipStackObject);
            ResetSingleStack(chipStackObject1);
            ResetSingleStack(chipStackObject5);
            ResetSingleStack(chipStackObject10);
            ResetSingleStack(chipStackObject25);
            ResetSingleStack(chipStackObject50);
        }

        /// <summary>
        /// 単一の積み上げ ChipObject を base Y 即時リセット + SetActive(false) する。
        /// stackObject が null なら no-op（per-denom の差し忘れでも Clear を壊さない）。
        /// </summary>
        private void ResetSingleStack(Transform stackObject)
        {
            if (stackObject == null) return;

            // Kills a pending rise first, because a running tween would otherwise move the object
            // away from base Y after this reset.
            stackObject.DOKill(complete: false);
            var pos = stackObject.localPosition;
            stackObject.localPosition = new Vector3(pos.x, chipStackBaseY, pos.z);
            // Hidden again so that GrowChipStackByOne's activation on the first chip marks the
            // start of a new stack.
            if (stackObject.gameObject.activeSelf) stackObject.gameObject.SetActive(false);
        }

        /// <summary>
        /// 額別の吸い込み target を解決する。per-denom (1/5/10/25/50) → fallback chipSinkTarget → null。
        /// 額が未対応 (= 1/5/10/25/50 以外) でも fallback を返すので全経路カバー。
        /// </summary>
        private Transform ResolveSinkTarget(int amount)
        {
            // Any amount other than 1, 5, 10, 25 or 50 goes straight to the fallback.
            Transform perDenom = amount switch
            {
                1  => chipSinkTarget1,
                5  => chipSinkTarget5,
                10 => chipSinkTarget10,
                25 => chipSinkTarget25,
                50 => chipSinkTarget50,
                _  => null,
            };
            // Unity's overloaded != is used here rather than ??, so a destroyed but non-null
            // reference also falls back.
            return perDenom != null ? perDenom : chipSinkTarget;
        }

        /// <summary>
        /// 額別の積み上げ ChipObject を解決する。per-denom (1/5/10/25/50) → fallback chipStackObject → null。
        /// </summary>
        private Transform ResolveStackObject(int amount)
        {
            Transform perDenom = amount switch
            {
                1  => chipStackObject1,
                5  => chipStackObject5,
                10 => chipStackObject10,
                25 => chipStackObject25,
                50 => chipStackObject50,
                _  => null,
            };
            // Same resolution order as ResolveSinkTarget: the per-amount field, then the shared
            // fallback, which may also be null.
            return perDenom != null ? perDenom : chipStackObject;
        }

        /// <summary>
        /// 吸い込み先 Transform の世界位置を ghost の親 Canvas のローカル座標 (anchoredPosition 空間)
        /// に変換する。同じ親の RectTransform で渡されたものはそのまま、それ以外は Camera を介して
        /// Canvas ローカルに射影する。
        /// </summary>
        private static Vector2 ResolveCanvasLocalPos(Transform target, RectTransform ghostRt)
        {
            // Fast path: a sibling RectTransform already shares the ghost's anchored space, so no
            // projection is needed.
            if (target is RectTransform targetRt &&
                targetRt.parent == ghostRt.parent)
            {
                return targetRt.anchoredPosition;
            }

            var parentRt = ghostRt.parent as RectTransform;
            // Without a RectTransform parent there is no anchored space to project into. Returning
            // the ghost's own position makes the sink tween stay in place.
            if (parentRt == null) return ghostRt.anchoredPosition;

            var canvas = ghostRt.GetComponentInParent<Canvas>();
            // Overlay canvases take a null camera in RectTransformUtility. Other render modes use
            // the canvas camera or the main camera.
            Camera cam = (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                ? (canvas.worldCamera ?? Camera.main)
                : null;

            // With a null camera, RectTransformUtility.WorldToScreenPoint treats the world
            // position as screen coordinates, which matches how overlay canvases are laid out.
            Vector3 screen = cam != null
                ? cam.WorldToScreenPoint(target.position)
                : (Vector3)RectTransformUtility.WorldToScreenPoint(null, target.position);

            // The return value is ignored. If the point cannot be mapped, localPos holds whatever
            // the call wrote.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                parentRt, screen, cam, out Vector2 localPos);
            return localPos;
        }

        /// <summary>ClearBet で呼び出し、現在の積み上げチップを破棄する。</summary>
        private void ClearPlacedChips()
        {
            // Destroying a chip kills its linked tweens, so a falling chip still publishes
            // BetChipAddEnd through OnKill and a sinking chip never grows a stack.
            for (int i = 0; i < placedChips.Count; i++)
            {
                if (placedChips[i] != null) Destroy(placedChips[i]);
            }
            // The list is cleared after the loop, so null entries left by earlier sinks are
            // dropped as well.
            placedChips.Clear();
            // 積み上げ表現も base Y へ戻す。
            ResetChipStack();
        }

        private void Update()
        {
            if (session == null) return;

            // Example: Phase is Betting and BetLocked is false, so inBet is true. Once the local
            // confirm or the session locks the bet, BetLocked becomes true and inBet turns false
            // while Phase is still Betting.
            bool inBet = session.Phase == GamePhase.Betting && !session.BetLocked;

            // Panel 自体は常に active にしておき、ボタンの表示制御は ButtonShowHide に移譲する。
            if (panelRoot != null && !panelRoot.activeSelf) panelRoot.SetActive(true);

            // Called every frame regardless of change, so SetVisible and ButtonShowHide must
            // tolerate repeated identical calls.
            SetVisible(bet1Button, inBet);
            SetVisible(bet5Button, inBet);
            SetVisible(bet10Button, inBet);
            SetVisible(bet25Button, inBet);
            SetVisible(bet50Button, inBet);
            SetVisible(clearBetButton, inBet);
            SetVisible(confirmBetButton, inBet);

            // ベット開始の瞬間に、前ラウンドから残っている placedChips と積み上げ表現を破棄する。
            if (!prevInBet && inBet)
                ClearPlacedChips();

            // 状態遷移を契機に ViewFsm トリガーを送出する。
            if (!prevInBet && inBet)
            {
                // 表示瞬間 (= reveal-begin)。BetButtonsRevealBegin を 1 度だけ publish し、
                // reveal-end は ack 送出時か引っ込め時に打つ。
                openBetButtonsReveal = true;
                // Rearmed on each new betting round so that this round's lock can publish
                // BetLockBegin once.
                lockBeginPublished = false;
                bus?.Publish(new BetButtonsRevealBegin());
            }
            else if (prevInBet && !inBet)
            {
                // reveal-end がまだ出ていなければ引っ込め時に打つ。
                if (openBetButtonsReveal)
                {
                    openBetButtonsReveal = false;
                    bus?.Publish(new BetButtonsRevealEnd());
                }
                // ベット → 非表示に戻る遷移: 自分 confirm 由来なら OnConfirmClick で publish 済み (flag で抑制)。
                // 他者 lock 伝搬 (BetLocked で InBet から外れる) の場合はここで publish する。
                if (session.Phase == GamePhase.Betting && session.BetLocked)
                {
                    // Reached only when leaving betting through a lock, not through a phase
                    // change. The local confirm has already set the flag, so only an externally
                    // driven lock publishes BetLockBegin(false) here.
                    if (!lockBeginPublished)
                    {
                        lockBeginPublished = true;
                        bus?.Publish(new BetLockBegin(false));
                    }
                    // BetLockEnd is published on every lock-driven exit, whichever path published
                    // the Begin.
                    bus?.Publish(new BetLockEnd());
                }
            }
            // Stored before the early return below, so the exit transition is seen exactly once.
            prevInBet = inBet;

            if (!inBet) return;

            // 残りチップ (Chips - CurrentBet) で各額ボタンの押下可否を更新する。
            int availableChips = session.Chips - session.CurrentBet;

            // Example: Chips 30 and CurrentBet 10 give 20 available, so the 1, 5 and 10 buttons
            // are enabled and the 25 and 50 buttons are disabled.
            SetActable(bet1Button, availableChips >= 1);
            SetActable(bet5Button, availableChips >= 5);
            SetActable(bet10Button, availableChips >= 10);
            SetActable(bet25Button, availableChips >= 25);
            SetActable(bet50Button, availableChips >= 50);
            // Clear is enabled only when there is a bet to remove.
            SetActable(clearBetButton, session.CurrentBet > 0);
            // ConfirmBet は CurrentBet>=1 の時のみ。Chips 残数には依存しない。
            SetActable(confirmBetButton, session.CurrentBet >= 1);

            // bet-ready ack。CurrentBet は条件にしない。
            UpdateButtonReadyAck(inBet);
        }

        /// <summary>
        /// bet-ready ack の判定材料を <see cref="ButtonReadyAcker"/> に渡す。
        ///   ・decisionType == "bet" か
        ///   ・ベットボタン群が表示中か
        ///   ・bet1 ボタンの <see cref="ButtonShowHide.IsFullyShown"/> が true か
        ///   ・decisionId / decisionStartedAtMs
        /// 送出判定そのものは acker 側が行う。
        /// </summary>
        private void UpdateButtonReadyAck(bool inBet)
        {
            if (session == null) return;
            // A missing decision type counts as not being a bet command.
            bool isBetCommand = (session.MyDecisionType ?? string.Empty) == "bet";
            // Readiness is measured on the bet1 button only. Without its ButtonShowHide this stays
            // false, and Bind warns that the ack then depends on the watchdog.
            bool isFullyShown = inBet && _bet1ButtonShowHide != null && _bet1ButtonShowHide.IsFullyShown;

            // Unscaled time keeps the acker's timing independent of Time.timeScale. Null ids are
            // passed as empty strings.
            _acker.Tick(
                Time.unscaledTime,
                session.MyDecisionId ?? string.Empty,
                session.MyDecisionStartedAtMs,
                isBetCommand,
                inBet,
                isFullyShown,
                _sendAckAndPublish ?? session.SendButtonReady);
        }

        // ---------- Helpers ----------

        /// <summary>
        /// ベットボタンの Show/Hide を操作する。
        ///
        /// <para>
        /// ButtonShowHide が付いているボタンは GameObject 自体を SetActive(false) せず、
        /// ButtonShowHide に処理を移譲する。付いていないボタンのみ SetActive にフォールバックする。
        /// </para>
        /// </summary>
        private static void SetVisible(Button b, bool visible)
        {
            if (b == null)
                return;

            // Looked up on every call, so a ButtonShowHide added or removed at runtime is picked
            // up on the next frame.
            var show = b.GetComponent<ButtonShowHide>();
            if (show != null)
            {
                show.SetVisible(visible);
                return;
            }

            // ButtonShowHide が付いていないボタンは従来どおり SetActive にフォールバック。
            if (b.gameObject.activeSelf != visible)
                b.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Button の interactable を設定するヘルパー。
        /// </summary>
        private static void SetActable(Button b, bool actable)
        {
            // A missing button is skipped, which matches the optional wiring throughout.
            if (b != null)
                b.interactable = actable;
        }

        // ---------- IGamePanel ----------

        public void Bind(IGameSession session)
        {
            // Unbinding first removes listeners added by an earlier Bind, so rebinding does not
            // make one click fire twice.
            Unbind();
            this.session = session;
            this.bus = session.EventBus;
            openBetButtonsReveal = false;
            lockBeginPublished = false;

            // ack 送出と同時に、まだ出ていなければ reveal-end を publish する。
            _sendAckAndPublish = (id) =>
            {
                // Reads the session field at call time, so after Unbind the ack is skipped. The
                // reveal-end is published only if a reveal is still open.
                this.session?.SendButtonReady(id);
                if (openBetButtonsReveal)
                {
                    openBetButtonsReveal = false;
                    bus?.Publish(new BetButtonsRevealEnd());
                }
            };

            if (bet1Button != null)
            {
                bet1Button.onClick.AddListener(() => OnChipClick(1, bet1Button));
                // bet1 ボタンの ButtonShowHide を、ack 送出条件 (IsFullyShown) の入力源として使う。
                _bet1ButtonShowHide = bet1Button.GetComponent<ButtonShowHide>();
                // Warns once per Bind. Ack sending is then left to the acker's watchdog.
                if (_bet1ButtonShowHide == null)
                    Debug.LogWarning("[BettingPanel] bet1Button に ButtonShowHide が無い — bet の ack は watchdog 経由になります", this);
            }
            if (bet5Button != null) bet5Button.onClick.AddListener(() => OnChipClick(5, bet5Button));
            if (bet10Button != null) bet10Button.onClick.AddListener(() => OnChipClick(10, bet10Button));
            if (bet25Button != null) bet25Button.onClick.AddListener(() => OnChipClick(25, bet25Button));
            if (bet50Button != null) bet50Button.onClick.AddListener(() => OnChipClick(50, bet50Button));
            if (clearBetButton != null) clearBetButton.onClick.AddListener(OnClearClick);
            if (confirmBetButton != null) confirmBetButton.onClick.AddListener(OnConfirmClick);
        }

        public void Unbind()
        {
            // RemoveAllListeners drops only runtime-added listeners, which are the ones Bind adds.
            // Listeners set in the Inspector are kept.
            ClearListeners(bet1Button, bet5Button, bet10Button, bet25Button, bet50Button, clearBetButton, confirmBetButton);
            session = null;
            // Resets the acker so that a later Bind starts a fresh decision.
            _acker.Reset();
            bus = null;
            _sendAckAndPublish = null;
        }

        /// <summary>
        /// Removes listeners and drops the session when the panel is destroyed.
        /// </summary>
        private void OnDestroy() => Unbind();

        private static void ClearListeners(params Button[] buttons)
        {
            foreach (var b in buttons)
                if (b != null) b.onClick.RemoveAllListeners();
        }

        private void OnChipClick(int amount, Button source)
        {
            // The bet goes to the session first. The visuals below run even when there is no
            // session.
            session?.PlaceBet(amount);
            Play(chipClickFeedbacks);
            // チップ追加の演出 Begin を publish したうえで落下演出を開始する。
            // Spawn できなかった場合は即 End を publish して Begin と対にする。
            bus?.Publish(new BetChipAddBegin(amount));
            // Begin is published before the spawn, so End from the tween callbacks can never come
            // before it.
            if (!SpawnChipDrop(amount, source))
                bus?.Publish(new BetChipAddEnd(amount));
        }

        private void OnClearClick()
        {
            // The view is cleared immediately, without waiting for the session to report the new
            // bet.
            session?.ClearBet();
            Play(clearClickFeedbacks);
            // 積み上げたチップをユーザー操作直後に破棄する。
            ClearPlacedChips();
        }

        private void OnConfirmClick()
        {
            // After this call the session is expected to set BetLocked, and Update then hides the
            // buttons on a later frame and publishes BetLockEnd.
            session?.ConfirmBet();
            Play(confirmClickFeedbacks);
            // 自分の confirm による lock 遷移は BetLockBegin(true) で起動する。
            // 他者 lock 伝搬の経路は Update 側で publish し、lockBeginPublished で重複を抑止する。
            if (!lockBeginPublished)
            {
                lockBeginPublished = true;
                bus?.Publish(new BetLockBegin(true));
            }
        }

        /// <summary>
        /// Every feedback play goes through FeedbackGate rather than calling the player directly.
        /// </summary>
        private static void Play(MMF_Player p) => FeedbackGate.Play(p);
    }
}
