/*
 * Drops ghost chip images onto the Player, Banker or Tie zone of the table and removes them later.
 * Each placed chip becomes a new Image under a layer RectTransform. It starts dropHeight above a
 * randomly jittered point near the zone's centre and falls there with a bounce. Per-side lists
 * keep the chips in placement order. RemoveLastChip takes from the end of a list, while ClearSide
 * and ClearAll destroy a whole list, killing each chip's tween first. Zone positions are converted
 * from world space to layer space through screen space, using the camera the canvas render mode
 * requires.
 */
using System.Collections.Generic;
using Baccarat.Logic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Baccarat.Views
{
    /// <summary>
    /// 指定 zone へチップ 1 個分の ghost を上方から落下させて配置し、
    /// <c>RemoveLastChip</c> / <c>ClearSide</c> / <c>ClearAll</c> で消去する演出サービス。
    ///
    /// 設計規約:
    /// • チップ額面の識別意味は持たない (見た目のみ)。
    /// • 各 BettingSide ごとに LIFO で 1 件ずつ削除する。
    /// • zone の Y は Canvas Y-up。dropHeight は target から上方 (+Y) に伸ばす。
    /// </summary>
    public sealed class ChipDropAnimator : MonoBehaviour
    {
        [Tooltip("ghost chip を載せる親 RectTransform。null なら zone の Canvas root を使用。")]
        [SerializeField] private RectTransform chipLayer;

        [Tooltip("落下アニメ duration (秒)。長めにとって重みを感じさせる。")]
        [SerializeField] private float flyDuration = 0.75f;

        [Tooltip("チップが落ち始める高さ (target からの上方向 px)。高い所から降らせて「降ってくる」体感を強める。")]
        [SerializeField] private float dropHeight = 640f;

        [Tooltip("ghost chip の表示サイズ。旧 44 → 33 (75%) でテーブル上で控えめに散らす。")]
        [SerializeField] private Vector2 chipSize = new Vector2(33f, 33f);

        /// <summary>
        /// Example: with a radius of 28, each chip lands up to 28 px away from the zone centre in a
        /// random direction.
        /// </summary>
        [Tooltip("zone 中心からの散布半径 (px)。複数チップが重ならないよう散らす。")]
        [SerializeField] private float scatterRadius = 28f;

        [SerializeField] private RectTransform playerZone;
        [SerializeField] private RectTransform bankerZone;
        [SerializeField] private RectTransform tieZone;

        /// <summary>
        /// Placed chips for each side, oldest first. Lists are created on demand by ListOf. Entries
        /// can become Unity-null if a chip is destroyed elsewhere, so the removal loops check for
        /// that.
        /// </summary>
        private readonly Dictionary<BettingSide, List<GameObject>> placed
            = new Dictionary<BettingSide, List<GameObject>>();

        /// <summary>
        /// 指定 side に 1 個の ghost chip を上方から落下させて配置する。
        /// sprite と color は source image から取得。
        /// </summary>
        public void PlaceChip(BettingSide side, Image source)
        {
            // The Image only supplies the sprite and tint. The source is never moved or changed.
            if (source == null) return;
            PlaceChip(side, source.sprite, source.color);
        }

        public void PlaceChip(BettingSide side, Sprite sprite, Color color)
        {
            var zone = ZoneOf(side);
            var layer = ResolveLayer(zone);
            // ResolveLayer is called before the null checks. It returns chipLayer even when the
            // zone is missing, so the zone is checked here as well.
            if (zone == null || layer == null || sprite == null) return;

            // ターゲットは zone 中心からわずかに散らす。
            Camera cam = LayerCamera(layer);
            // Going through screen space gives the zone centre in the layer's local coordinates,
            // even when the zone and the layer have different parents or scales.
            Vector2 from = WorldToLocal(layer, zone.position, cam);
            Vector2 jitter = Random.insideUnitCircle * scatterRadius;
            Vector2 target = from + jitter;
            // Example: a target of (10, -5) with a dropHeight of 640 gives a start of (10, 635),
            // straight above the landing spot.
            Vector2 start = target + new Vector2(0f, dropHeight); // 上方から放り込む

            var go = new GameObject("BetChip", typeof(RectTransform),
                                    typeof(CanvasRenderer), typeof(Image));
            var rt = (RectTransform)go.transform;
            // With false, the new chip keeps its local values instead of being adjusted to keep a
            // world position. sizeDelta and anchoredPosition are therefore read in the layer's
            // space.
            rt.SetParent(layer, false);
            rt.sizeDelta = chipSize;
            rt.anchoredPosition = start;
            // Moving the chip to the last sibling draws it above everything already in the layer,
            // including earlier chips.
            rt.SetAsLastSibling();

            var img = go.GetComponent<Image>();
            img.sprite = sprite;
            img.color = color;
            // Ghost chips do not take raycasts, so they never block clicks on the betting zones
            // beneath them.
            img.raycastTarget = false;
            // The chip is registered before its tween starts, so RemoveLastChip or ClearSide can
            // remove it mid-fall.
            ListOf(side).Add(go);

            // 始端 scale は 1。
            rt.localScale = Vector3.one;
            // The tween moves anchoredPosition from start to target with OutBounce, so the chip
            // bounces on landing. SetLink kills the tween when the chip is destroyed.
            DOTween.To(() => rt.anchoredPosition,
                        v  => rt.anchoredPosition = v,
                        target, flyDuration)
                .SetEase(Ease.OutBounce)
                .SetLink(go);
        }

        /// <summary>指定側の最後に置いた chip を消す。即時 DOKill + Destroy。</summary>
        public void RemoveLastChip(BettingSide side)
        {
            var list = ListOf(side);
            // Walks backwards and drops destroyed entries along the way. The method returns after
            // the first live chip it finds, so exactly one chip is removed, or none if the list
            // has no live chips.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var go = list[i];
                list.RemoveAt(i);
                if (go == null) continue;
                go.transform.DOKill();
                Destroy(go);
                return;
            }
        }

        /// <summary>指定側の chip を全部消す。</summary>
        public void ClearSide(BettingSide side)
        {
            var list = ListOf(side);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == null) continue;
                list[i].transform.DOKill();
                Destroy(list[i]);
            }
            // The list is emptied after the loop, which also discards entries that were already
            // null.
            list.Clear();
        }

        public void ClearAll()
        {
            ClearSide(BettingSide.Player);
            ClearSide(BettingSide.Banker);
            ClearSide(BettingSide.Tie);
        }

        // ────────────────────────── helpers ──────────────────────────

        private RectTransform ZoneOf(BettingSide side)
        {
            switch (side)
            {
                case BettingSide.Player: return playerZone;
                case BettingSide.Banker: return bankerZone;
                case BettingSide.Tie:    return tieZone;
                default: return null;
            }
        }

        private List<GameObject> ListOf(BettingSide side)
        {
            if (!placed.TryGetValue(side, out var list))
            {
                list = new List<GameObject>();
                placed[side] = list;
            }
            return list;
        }

        private RectTransform ResolveLayer(RectTransform zone)
        {
            // An assigned chipLayer always wins. Otherwise each zone uses the root of its own
            // nearest parent Canvas.
            if (chipLayer != null) return chipLayer;
            if (zone == null) return null;
            var canvas = zone.GetComponentInParent<Canvas>();
            if (canvas != null) return canvas.transform as RectTransform;
            return null;
        }

        private static Camera LayerCamera(RectTransform layer)
        {
            var canvas = layer.GetComponentInParent<Canvas>();
            if (canvas == null) return null;
            // Screen Space Overlay canvases need a null camera for the RectTransformUtility
            // conversions.
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
            // Camera.main is the fallback when the canvas has no worldCamera assigned.
            return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
        }

        private static Vector2 WorldToLocal(RectTransform layer, Vector3 world, Camera cam)
        {
            var sp = RectTransformUtility.WorldToScreenPoint(cam, world);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, sp, cam, out var local);
            return local;
        }
    }
}
