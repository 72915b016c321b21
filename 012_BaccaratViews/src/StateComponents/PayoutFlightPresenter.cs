/*
 * Plays the payout sequence after a PayoutFlightBegin event. It publishes CardExitBegin and waits
 * for the shared hand's exit callback, or continues at once when no hand is assigned. It then
 * publishes CardExitEnd, clears the dropped chips, and flies one ghost chip per winning seat from
 * the winning side's zone to that seat's target. sequenceActive blocks a second start until Finish
 * runs. flightsPending counts the running flights so that only the last one to complete publishes
 * PayoutFlightEnd.
 */
using System.Collections.Generic;
using Baccarat.Adapters;
using Baccarat.Logic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Views.StateComponents
{
    /// <summary>
    /// ペイアウト時のカード退場 + チップ ghost flight を扱う。
    ///
    /// シーケンス:
    ///   1. PayoutFlightBegin 受信
    ///   2. CardExitBegin を発火して `SharedHandView.PlayCardsExit` を呼ぶ
    ///   3. exit 完了 → CardExitEnd を発火し ChipDropAnimator.ClearAll
    ///   4. 勝ち側 zone をソース、自席 (MyChips) と勝った他プレイヤーの席を終点に
    ///      1 席 1 枚の ghost chip を飛ばす
    ///   5. 全 flight 完了 → PayoutFlightEnd
    /// </summary>
    public sealed class PayoutFlightPresenter : StateComponentBase
    {
        /* ---- References ---- */

        [Header("References")]
        [SerializeField]
        private BaccaratGame game;

        [SerializeField]
        private SharedHandView sharedHand;

        [SerializeField]
        private ChipDropAnimator chipDrop;

        [SerializeField]
        private SeatDisplay seatDisplay;

        /* ---- Source zones (起点) ---- */

        [Header("Source zones (TableCanvas3D 内、勝ち side が chip 出発点)")]
        [SerializeField]
        private RectTransform playerZone;

        [SerializeField]
        private RectTransform bankerZone;

        [SerializeField]
        private RectTransform tieZone;

        /* ---- Flight layer / ゴール targets (2D canvas) ---- */

        [Header("Flight layer / targets (2D canvas)")]
        [Tooltip(
            "ghost chip を載せる RectTransform (ScreenSpaceCamera canvas 直下推奨)。"
        )]
        [SerializeField]
        private RectTransform flightLayer;

        [Tooltip("自席勝利時の chip 到着先 (MyChips HUD)。")]
        [SerializeField]
        private RectTransform myChipsTarget;

        [SerializeField]
        private Sprite chipSprite;

        [SerializeField]
        private Vector2 chipSize = new Vector2(44f, 44f);

        /* ---- Timing ---- */

        [Header("Timing")]
        [Tooltip("カード右はけの duration (秒)。")]
        [SerializeField]
        private float cardExitDuration = 0.45f;

        [Tooltip("カード右はけの移動量 (px、+X 方向)。画面外まで飛ばす。")]
        [SerializeField]
        private float cardExitOffsetX = 900f;

        [SerializeField]
        private float fadeInSec = 0.2f;

        [SerializeField]
        private float flightSec = 0.6f;

        [SerializeField]
        private float fadeOutSec = 0.2f;

        /// <summary>
        /// Set in StartSequence and cleared only by Finish or by the unbound path of OnCardsExited;
        /// while it is true, further PayoutFlightBegin events are ignored.
        /// </summary>
        private bool sequenceActive;
        /// <summary>
        /// Set to the number of winners before any flight starts; each completed flight decrements
        /// it.
        /// </summary>
        private int flightsPending;

        protected override void SubscribeAll()
        {
            Subscribe<PayoutFlightBegin>(_ => StartSequence());
        }

        private void Awake()
        {
            // ランタイム生成の MiniGameShell 経由で配置された BaccaratGame も
            // 確実に拾うため FindAnyObjectByType で解決する。
            if (game == null)
            {
                // Runs only when no reference was assigned in the Inspector; if none is found,
                // game stays null, the session is null, and the sequence finishes with no flights.
                game = Object.FindAnyObjectByType<BaccaratGame>();
            }
        }

        private void StartSequence()
        {
            // A duplicate begin during a running sequence is dropped rather than restarting the
            // cards or chips.
            if (sequenceActive)
            {
                return;
            }

            sequenceActive = true;
            Log("CardExit");
            bus.Publish(new CardExitBegin());

            if (sharedHand != null)
            {
                // OnCardsExited is the completion callback, which keeps the order card exit, then
                // chip clear, then flights.
                sharedHand.PlayCardsExit(cardExitDuration, cardExitOffsetX, OnCardsExited);
            }
            else
            {
                // With no shared hand, the sequence continues synchronously inside the same event
                // handler.
                OnCardsExited();
            }
        }

        private void OnCardsExited()
        {
            // 遅延コールバックが OnDestroy 後に走るケースでは bus が null (Unbind 済み) なので復旧。
            if (bus == null)
            {
                // The flag is reset so a later bind can start again; PayoutFlightEnd is not
                // published on this path.
                sequenceActive = false;
                return;
            }

            bus.Publish(new CardExitEnd());
            // 残留 placed chips は flight 開始前に消す。
            if (chipDrop != null)
            {
                chipDrop.ClearAll();
            }

            LaunchWinnerFlights();
        }

        private void LaunchWinnerFlights()
        {
            IGameSession session = game != null ? game.Session : null;
            List<(int seat, int delta, RectTransform target)> winners = CollectWinners(session);

            // Finish still runs with zero winners or no layer, so PayoutFlightEnd is published
            // either way. A null session always yields an empty list, so session is non-null past
            // this check.
            if (winners.Count == 0 || flightLayer == null)
            {
                Finish();
                return;
            }

            // The source is computed once for all flights; an unassigned zone maps to the layer's
            // local origin.
            Vector2 fromLocal = ToLayerLocal(SourceZone(session.WinningSide));
            // Assigned before launching so each completion counts down from the full total.
            flightsPending = winners.Count;
            Log($"ChipFlight x{winners.Count}");

            foreach ((int seat, int delta, RectTransform target) in winners)
            {
                LaunchOne(seat, delta, fromLocal, ToLayerLocal(target));
            }
        }

        /// <summary>
        /// 勝った席 (RoundDelta &gt; 0) を集める。自席は MyChips HUD、
        /// 他席は表示セル番号から引いた <see cref="SeatBox"/> の Rect を到着先にする。
        /// 空席・セルが解決できない席は載せない。
        /// </summary>
        private List<(int seat, int delta, RectTransform target)> CollectWinners(
            IGameSession s
        )
        {
            List<(int, int, RectTransform)> list = new List<(int, int, RectTransform)>();
            if (s == null)
            {
                return list;
            }

            // The own seat is added only for a positive delta and an assigned HUD target, keyed by
            // MySeatIndex.
            if (s.RoundDelta > 0 && myChipsTarget != null)
            {
                list.Add((s.MySeatIndex, s.RoundDelta, myChipsTarget));
            }

            foreach (RemotePlayerView other in s.OtherPlayers)
            {
                if (other == null || other.IsVacant || other.RoundDelta <= 0)
                {
                    continue;
                }

                // Other seats are looked up by their display cell relative to the local seat, but
                // the list records the absolute SeatIndex.
                int display = TableLayout.DisplaySeatOf(other.SeatIndex, s.MySeatIndex);
                SeatBox box = seatDisplay != null
                    ? seatDisplay.GetBoxByDisplay(display)
                    : null;
                // Seats without a resolvable box are skipped, so they get no flight and do not
                // count toward flightsPending.
                if (box == null || box.Rect == null)
                {
                    continue;
                }

                list.Add((other.SeatIndex, other.RoundDelta, box.Rect));
            }

            return list;
        }

        /// <summary>
        /// 1 席ぶんの ghost chip を source → target へ飛ばす。
        /// スケール in → 移動 → フェードアウトの順で、各区切りでイベントを発火する。
        /// 全 flight が終わったら <see cref="Finish"/>。
        /// </summary>
        private void LaunchOne(
            int seat,
            int delta,
            Vector2 source,
            Vector2 target
        )
        {
            // The award event fires when the chip is launched, before it becomes visible.
            bus.Publish(new PayoutAwarded(seat, delta));
            bus.Publish(new ChipFadeInBegin(seat));

            GameObject ghost = new GameObject(
                "PayoutChip",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image)
            );
            RectTransform rt = (RectTransform)ghost.transform;
            rt.SetParent(flightLayer, false);
            rt.sizeDelta = chipSize;
            rt.anchoredPosition = source;
            // The chip starts at zero scale so the first tween grows it in.
            rt.localScale = Vector3.zero;
            // Moves the chip to the end of the layer so it draws over earlier siblings.
            rt.SetAsLastSibling();

            Image img = ghost.GetComponent<Image>();
            img.sprite = chipSprite;
            // The chip does not catch raycasts, so it cannot block clicks on the UI underneath.
            img.raycastTarget = false;

            // SetLink ties the sequence to the ghost GameObject, so DOTween kills it when that
            // object is destroyed.
            Sequence seq = DOTween.Sequence().SetTarget(rt).SetLink(ghost);
            // OutBack overshoots slightly past full scale before settling at 1.
            seq.Append(rt.DOScale(1f, fadeInSec).SetEase(Ease.OutBack));
            seq.AppendCallback(() =>
            {
                // Null-conditional because these callbacks run later and the component may have
                // been unbound by then.
                bus?.Publish(new ChipFadeInEnd(seat));
                bus?.Publish(new ChipOnFieldBegin(seat));
            });
            seq.Append(
                DOTween.To(
                    () => rt.anchoredPosition,
                    v => rt.anchoredPosition = v,
                    target,
                    flightSec
                ).SetEase(Ease.InOutCubic)
            );
            seq.AppendCallback(() =>
            {
                bus?.Publish(new ChipOnFieldEnd(seat));
                bus?.Publish(new ChipFadeOutBegin(seat));
            });
            // The alpha tween writes the whole color back, since Image.color is a struct copy.
            seq.Append(
                DOTween.To(
                    () => img.color.a,
                    a => { Color c = img.color; c.a = a; img.color = c; },
                    0f,
                    fadeOutSec
                )
            );
            // Join runs the shrink alongside the fade, so the last phase lasts fadeOutSec. With
            // the defaults each chip takes 0.2 + 0.6 + 0.2 = 1.0 s.
            seq.Join(rt.DOScale(0.6f, fadeOutSec).SetEase(Ease.InCubic));
            seq.OnComplete(() =>
            {
                bus?.Publish(new ChipFadeOutEnd(seat));
                Destroy(ghost);
                // With three winners the counter goes 3, 2, 1, 0, and only the third completion
                // calls Finish.
                flightsPending--;
                if (flightsPending <= 0)
                {
                    Finish();
                }
            });
        }

        private void Finish()
        {
            sequenceActive = false;
            Log("PayoutFlightEnd");
            // May run after Unbind, so the publish is skipped when bus is null.
            bus?.Publish(new PayoutFlightEnd());
        }

        /* ---- zone / 座標変換 ---- */

        private RectTransform SourceZone(WinningSide side)
        {
            switch (side)
            {
                case WinningSide.Player: return playerZone;
                case WinningSide.Banker: return bankerZone;
                case WinningSide.Tie: return tieZone;
                // An unknown side returns null, which ToLayerLocal turns into the layer origin.
                default: return null;
            }
        }

        /// <summary>zone の screen 位置を flightLayer の local 座標に変換。</summary>
        private Vector2 ToLayerLocal(RectTransform src)
        {
            // Falls back to zero so a missing zone or layer still produces a position instead of
            // throwing.
            if (src == null || flightLayer == null)
            {
                return Vector2.zero;
            }

            // Maps through screen space using each rect's own canvas camera. This lets a zone on
            // the table canvas land at the matching point on the 2D flight layer.
            Vector2 screen = RectTransformUtility.WorldToScreenPoint(
                CameraOf(src),
                src.position
            );
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                flightLayer,
                screen,
                CameraOf(flightLayer),
                out Vector2 local
            );
            return local;
        }

        private static Camera CameraOf(RectTransform rt)
        {
            // Uses the nearest parent Canvas; with none, Camera.main is assumed.
            Canvas canvas = rt.GetComponentInParent<Canvas>();
            if (canvas == null)
            {
                return Camera.main;
            }

            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                // Overlay canvases need a null camera for the RectTransformUtility conversions.
                return null;
            }

            // Uses Camera.main when the canvas has no world camera assigned.
            return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
        }
    }
}
