/*
 * Makes one hand card forward mouse clicks to its owning view as a hand index, and lets that view
 * drive a selected state that lifts the card and attaches a badge. Bind must run first: it records
 * the owner, the index and the resting local position that every rise and lower is measured from.
 * SetSelected moves the card by tween or instantly and spawns or destroys a single badge child.
 * OnDestroy kills any running tween and removes the badge.
 */
using DG.Tweening;
using UnityEngine;

namespace Poker.Views
{
    /// <summary>
    /// 5枚ポーカー手札の 1 枚に付けるクリック受け取りコンポーネント。
    ///
    /// クリックで <see cref="PokerHandView.NotifyCardClicked"/> を呼ぶ。
    /// 選択中カードは Y 軸に rise し、'選択中' badge prefab を表示。
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PokerCardClickable : MonoBehaviour
    {
        [Tooltip("選択時にカードが上昇する Y 距離 (world unit)")]
        [SerializeField] private float riseHeight = 0.06f;

        [Tooltip("上昇/下降アニメ時間")]
        [SerializeField] private float riseDuration = 0.18f;

        [Tooltip("'選択中' badge prefab の Y オフセット (カード基準)")]
        [SerializeField] private float badgeYOffset = 0.18f;

        [Tooltip("Badge 世界 scale 倍率 (Sprite/TMP3D が微小 scale のため拡大)。\ncard 真上に出すので 0.3〜0.6 程度が読みやすい (大きすぎると画面を覆ってしまう)。")]
        [SerializeField] private float badgeScaleMultiplier = 0.4f;

        [Tooltip("選択中を示す badge prefab (default: Badge_Selecting.prefab)。\nInspector で未指定 (null) なら Resources からの動的 load を試みる → それも無ければ spawn skip。")]
        [SerializeField] private GameObject selectingBadgePrefab;

        private PokerHandView owner;
        private int handIndex;
        private Vector3 baseLocalPos;
        private Tween riseTween;
        private GameObject spawnedBadge;
        private bool selectedNow;

        public void Bind(PokerHandView ownerView, int handIdxInHand)
        {
            owner = ownerView;
            handIndex = handIdxInHand;
            // The current localPosition becomes the rest position, so bind only after the card has
            // been placed; selectedNow is reset without moving the card or removing an existing
            // badge.
            baseLocalPos = transform.localPosition;
            selectedNow = false;
        }

        /// <summary>選択中 badge prefab を runtime 上書きできるようにする</summary>
        public void SetSelectingBadgePrefab(GameObject prefab)
        {
            selectingBadgePrefab = prefab;
        }

        private void OnMouseDown()
        {
            // Clicks that arrive before Bind are ignored.
            if (owner == null) return;
            owner.NotifyCardClicked(handIndex);
        }

        /// <summary>
        /// 選択状態を切替。animate=true なら rise/lower をアニメーションし、false なら即時更新する。
        /// 選択時は badge を spawn、解除時は destroy する。
        /// </summary>
        public void SetSelected(bool selected, bool animate)
        {
            // A repeated call with the same state returns early, so the tween is not restarted and
            // no second badge spawns.
            if (selectedNow == selected) return;
            selectedNow = selected;

            // Stopping the previous tween keeps it from fighting the new move or overwriting the
            // instant assignment.
            riseTween?.Kill();

            // Example: with baseLocalPos (0, 0, 0) and riseHeight 0.06 the target is (0, 0.06, 0)
            // when selected and (0, 0, 0) when not, so a half-finished rise still ends exactly at
            // rest.
            var target = baseLocalPos + (selected ? new Vector3(0f, riseHeight, 0f) : Vector3.zero);
            if (animate)
            {
                riseTween = transform.DOLocalMove(target, riseDuration).SetEase(Ease.OutQuad);
            }
            else
            {
                transform.localPosition = target;
            }

            if (selected)
                ShowSelectedBadge();
            else
                HideSelectedBadge();
        }

        private void ShowSelectedBadge()
        {
            // At most one badge exists per card.
            if (spawnedBadge != null) return;

            // A prefab set in the Inspector or at runtime wins over the Resources fallback; if
            // neither exists the card still rises but shows no badge.
            var prefab = selectingBadgePrefab;
            if (prefab == null)
                prefab = Resources.Load<GameObject>("Badges/Badge_Selecting");

            if (prefab == null) return;

            // Passing false keeps the prefab's local values relative to the card, which the next
            // three assignments then override.
            spawnedBadge = Object.Instantiate(prefab, transform, false);
            if (spawnedBadge == null) return;

            var t = spawnedBadge.transform;
            // Places the badge above the card's origin with the configured scale.
            t.localPosition = new Vector3(0f, badgeYOffset, 0f);
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one * badgeScaleMultiplier;
        }

        private void HideSelectedBadge()
        {
            if (spawnedBadge == null) return;
            Object.Destroy(spawnedBadge);
            // Destroy is deferred to the end of the frame, so clearing the field now lets a
            // reselect in the same frame spawn a fresh badge.
            spawnedBadge = null;
        }

        private void OnDestroy()
        {
            riseTween?.Kill();
            if (spawnedBadge != null)
                Object.Destroy(spawnedBadge);
        }
    }
}
