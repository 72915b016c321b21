using Baccarat.Adapters;
using Baccarat.Shell;
using DG.Tweening;
using UnityEngine;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// カード演出 (カメラ shake / flip ジャンプ / 最終カード zoom)。
    ///
    /// <para>演出内訳</para>
    /// <para>1. shake は <see cref="SimpleCameraShake"/> 経由。Inspector で
    ///     <c>lightShake*</c> (通常着地) / <c>strongShake*</c> (flip
    ///     イベント用) を調整できる。</para>
    ///
    /// <para>2. ラスト card のジャンプ: card の縦方向 jump を
    ///     <see cref="DOTween"/> で anchoredPosition.y を過渡加算する形で実装</para>
    ///
    /// <para>3. ラスト card への zoom (camera perspective):</para>
    ///     <list type="bullet">
    ///       <item>Fast 段階 (1s) : default → slow の開始点 (高速接近)</item>
    ///       <item>Slow 段階 (4s) : slow 開始点 → slow 終了点 (ゆっくり最終位置)</item>
    ///     </list>
    /// <para>slow 終了位置は XY が card 方向へ <c>slowZoomDirAmount</c> 前進した点、
    /// Z が <c>slowZoomTargetZ</c> で決まる。</para>
    ///
    /// <para>slowZoomDirAmount を 0 にすれば X/Y は零ドリフトになり、Z 軸の前進のみに
    /// なる (2 段階 zoom の挙動は維持)。</para>
    /// </summary>
    public sealed class CardEffectPresenter : StateComponentBase
    {
        // ──────────── Inspector ────────────

        [Header("Refs (未設定なら FindAnyObjectByType で解決)")]
        [SerializeField] private SimpleCameraShake cameraShake;
        [SerializeField] private Transform cameraTransform;
        [SerializeField] private SharedHandView handView;

        [Header("① 通常 card 着地シェイク (CardSettleBegin)")]
        [SerializeField] private float lightShakeDuration     = 0.25f;
        [SerializeField] private Vector3 lightShakePos        = new Vector3(0.025f, 0.025f, 0.015f);
        [SerializeField] private Vector3 lightShakeRot        = new Vector3(1.5f, 1.5f, 1.0f);

        [Header("② ラスト card flip 瞬間シェイク + jump (CardRevealBegin)")]
        [SerializeField] private float strongShakeDuration    = 0.45f;
        [SerializeField] private Vector3 strongShakePos       = new Vector3(0.08f, 0.08f, 0.05f);
        [SerializeField] private Vector3 strongShakeRot       = new Vector3(4f, 4f, 3f);

        [Tooltip("ラスト card が flip 直前に縦方向に跳ねる px 量。anchoredPosition.y に加算。")]
        [SerializeField] private float jumpHeightPx           = 60f;
        [SerializeField] private float jumpUpDuration         = 0.18f;
        [SerializeField] private float jumpDownDuration       = 0.22f;

        [Header("③ ラスト card への 2 段階 perspective zoom (CardFlipBegin → CardFlipEnd)")]
        [Tooltip("最終 (slow 段階終了) で camera が寄る X/Y 方向 (= dir 方向) の総前進量。X/Y は dir 比例。")]
        [SerializeField] private float slowZoomDirAmount     = 0.30f;

        [Tooltip("最終 (slow 段階終了) の camera Z 座標 (absolute, 世界単位)。\ndefault camera Z=-0.55 に対し -0.375 で 0.175 ほど前進。")]
        [SerializeField] private float slowZoomTargetZ       = -0.375f;

        [Tooltip("段階 1 (高速、1 秒) で進む割合 (0-1)。default→final の直線上、この割合進んだ点が fast 終了点。")]
        [Range(0f, 1f)]
        [SerializeField] private float fastFraction           = 0.5f;

        [Tooltip("段階 1 の時間 (秒)。fastFraction を 1s で消化。")]
        [SerializeField] private float fastZoomDuration       = 1.0f;
        [SerializeField] private Ease fastZoomEase            = Ease.OutCubic;

        [Tooltip("段階 2 の時間 (秒)。DramaWait 5s − fast 1s = 4s が DuelBadge 開始と同期する目安。")]
        [SerializeField] private float slowZoomDuration       = 4.0f;
        [SerializeField] private Ease slowZoomEase            = Ease.OutQuad;

        [Tooltip("CardFlipEnd で元位置に戻る時間。")]
        [SerializeField] private float zoomOutDuration        = 0.5f;
        [SerializeField] private Ease zoomOutEase             = Ease.InOutCubic;

        // ──────────── runtime state ────────────
        private Vector3 cameraDefaultPos;
        private bool cameraPosCaptured = false;
        /// <summary>
        /// Private tween id so Kill stops only zoom tweens, not shakes or other tweens on the
        /// camera transform.
        /// </summary>
        private readonly object zoomTweenTarget = new object();

        protected override void SubscribeAll()
        {
            if (cameraShake == null)
                cameraShake = FindAnyObjectByType<SimpleCameraShake>();
            if (cameraTransform == null && cameraShake != null)
                cameraTransform = cameraShake.transform;
            if (handView == null)
                handView = FindAnyObjectByType<SharedHandView>();

            // Captured once, before any zoom, so the default is never a mid-zoom position.
            CaptureCameraDefault();

            // ① 通常 card 着地シェイク
            Subscribe<CardSettleBegin>(ev =>
            {
                DoShake(lightShakeDuration, lightShakePos, lightShakeRot);
            });

            // ラスト card 着地 → zoom in 開始
            Subscribe<FinalCardLanded>(ev =>
            {
                // Zoom starts on landing, ahead of the reveal shake and jump.
                StartZoomIn(ev.IsBanker, ev.CardIdx);
            });
            Subscribe<CardRevealBegin>(ev =>
            {
                // ② strong shake (flip イベント!)
                DoShake(strongShakeDuration, strongShakePos, strongShakeRot);

                // ラスト card の縦ジャンプ (= 気持ち浮いてから flip)
                DoCardJump(ev.IsBanker, ev.CardIdx);
            });
            Subscribe<CardRevealEnd>(ev =>
            {
                // flip 完了時にも strong shake
                DoShake(strongShakeDuration, strongShakePos, strongShakeRot);
            });

            // ③ 段階 2 終了 → CardFlipEnd を受信して zoom out
            Subscribe<CardFlipEnd>(_ =>
            {
                StartZoomOut();
            });

            Subscribe<PhaseEnter>(ev =>
            {
                // Backup zoom-out in case CardFlipEnd is not received; a second call just restarts
                // the same tween back to default.
                if (ev.Phase == Baccarat.Logic.RoundPhase.Showdown)
                {
                    // Result 遷移でも防御的に zoom out を呼ぶ
                    StartZoomOut();
                }
            });
        }

        // ──────────── presentation helpers ────────────

        private void DoShake(float dur, Vector3 posStr, Vector3 rotStr)
        {
            if (cameraShake == null) return;
            cameraShake.Shake(dur, posStr, rotStr);
        }

        /// <summary>ラスト card を flip の直前に縦方向に跳ねさせる。
        /// 上昇 → 下降 で「気持ち浮いて」から flip する感覚。</summary>
        private void DoCardJump(bool isBanker, int cardIdx)
        {
            if (handView == null) return;
            var go = handView.GetCardGameObject(isBanker, cardIdx);
            if (go == null) return;
            var rt = go.GetComponent<RectTransform>();
            if (rt == null) return;

            // The base is read before Kill, so a jump interrupted mid-air returns to the raised
            // height instead of the true rest position.
            Vector2 baseAnchored = rt.anchoredPosition;
            DOTween.Kill(rt);

            var capturedRt = rt;
            DOTween.Sequence()
                .SetTarget(rt)
                .SetLink(go)  // GameObject 破棄で tween も自動停止
                .Append(DOTween.To(
                    () => capturedRt.anchoredPosition.y,
                    y =>
                    {
                        // Only y is written; x is read live so horizontal movement by other code
                        // is kept.
                        capturedRt.anchoredPosition = new Vector2(
                            capturedRt.anchoredPosition.x, y);
                    },
                    baseAnchored.y + jumpHeightPx,
                    jumpUpDuration)
                    .SetEase(Ease.OutQuad))
                .Append(DOTween.To(
                    () => capturedRt.anchoredPosition.y,
                    y =>
                    {
                        capturedRt.anchoredPosition = new Vector2(
                            capturedRt.anchoredPosition.x, y);
                    },
                    baseAnchored.y,
                    jumpDownDuration)
                    .SetEase(Ease.InQuad));
        }

        private void CaptureCameraDefault()
        {
            // The first capture is final; later moves of the camera rig are not picked up.
            if (cameraPosCaptured || cameraTransform == null) return;
            cameraDefaultPos = cameraTransform.position;
            cameraPosCaptured = true;
        }

        /// <summary>ラスト card への 2 段階 perspective zoom。
        ///
        /// <para>XY は card 方向へ、Z は slowZoomTargetZ へ前進する。</para>
        ///
        /// <para>段階 1 (fast, fastZoomDuration 秒): default → fast 中間点</para>
        /// <para>段階 2 (slow, slowZoomDuration 秒): fast 中間点 → slow 終了点</para>
        /// </summary>
        private void StartZoomIn(bool isBanker, int cardIdx)
        {
            if (cameraTransform == null) return;
            // Captures now if the camera was missing when events were subscribed.
            CaptureCameraDefault();

            // 実際に最終 card の world 位置を取得して方向を計算する。
            // 取得できなければ camera の forward を使う。
            Vector3 cardWorldPos;
            // The direction runs from the default position, not the current one, so repeated zooms
            // aim the same way.
            Vector3 toward = TryGetCardWorldPosition(isBanker, cardIdx, out cardWorldPos)
                ? (cardWorldPos - cameraDefaultPos).normalized
                : cameraTransform.forward;

            // slow 終了位置 (= XY = cardpos 方向に slowZoomDirAmount だけ進んだ点、
            //                Z = slowZoomTargetZ)。
            Vector3 finalXY = cameraDefaultPos + toward * slowZoomDirAmount;
            // Z is absolute, not relative: with default Z -0.55 and target -0.375 the camera moves
            // 0.175 forward regardless of toward.z.
            Vector3 finalPos = new Vector3(finalXY.x, finalXY.y, slowZoomTargetZ);

            // fast 中間点 = default → final の補間 (= fastFraction 割合進んだ点、XY + Z 両方)。
            Vector3 fastPos = Vector3.Lerp(cameraDefaultPos, finalPos, fastFraction);

            // Kills any zoom-in or zoom-out in progress so two DOMove tweens never fight over the
            // position.
            DOTween.Kill(zoomTweenTarget);
            // 2 段階 in tween: fast (高速前進) → slow (ゆっくり最終位置へ)
            DOTween.Sequence()
                .SetTarget(zoomTweenTarget)
                .Append(cameraTransform.DOMove(fastPos, fastZoomDuration)
                    .SetEase(fastZoomEase))
                .Append(cameraTransform.DOMove(finalPos, slowZoomDuration)
                    .SetEase(slowZoomEase));
        }

        /// <summary>最終カードの world 座標を返す。
        /// RectTransform があればそのコーナーの対角中点を使い、
        /// なければ transform.position をそのまま使う。</summary>
        private bool TryGetCardWorldPosition(bool isBanker, int cardIdx, out Vector3 worldPos)
        {
            worldPos = Vector3.zero;
            if (handView == null) return false;
            var go = handView.GetCardGameObject(isBanker, cardIdx);
            if (go == null) return false;
            var rt = go.GetComponent<RectTransform>();
            if (rt == null)
            {
                // go が RectTransform ではない場合 → transform.position をそのまま使う
                worldPos = go.transform.position;
                return true;
            }

            // RectTransform のコーナー 4 点を世界座標に変換し、対角平均を中心とする
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // Corners 0 and 2 are opposite, so their midpoint is the rect's center even when
            // rotated.
            worldPos = (corners[0] + corners[2]) * 0.5f;
            return true;
        }

        private void StartZoomOut()
        {
            // Without a captured default there is nowhere to return to, so nothing moves.
            if (cameraTransform == null || !cameraPosCaptured) return;
            DOTween.Kill(zoomTweenTarget);
            cameraTransform.DOMove(cameraDefaultPos, zoomOutDuration)
                .SetEase(zoomOutEase)
                .SetTarget(zoomTweenTarget);
        }
    }
}
