/*
 * Spawns roundStartBadgePrefab when RoundStartIntroBegin arrives and destroys it after the
 * payload's DurationSec. The parent is roundStartBadgeAnchor, or else the transform of the Canvas
 * FindFirstObjectByType returns; with neither, or with no prefab, nothing is spawned.
 */
using Blackjack.Adapters;
using UnityEngine;

namespace Blackjack.Views.StateComponents
{
    /// <summary>
    /// ラウンド開始バッジ演出。
    /// RoundStartIntroBegin payload を購読して roundStartBadgePrefab を Instantiate し、
    /// DurationSec 秒後に破棄する。
    /// </summary>
    public sealed class RoundStartBadgeStateComponent : StateComponentBase
    {
        [Tooltip("画面中央に出す Round Start バッジ Prefab (旧 RoundOrchestrator.roundStartBadgePrefab を割当)。null なら no-op。")]
        [SerializeField] private GameObject roundStartBadgePrefab;

        [Tooltip("バッジ生成親 Transform (旧 RoundOrchestrator.roundStartBadgeAnchor)。未割当なら active scene の最初の Canvas を fallback。")]
        [SerializeField] private Transform roundStartBadgeAnchor;

        protected override void SubscribeAll()
        {
            Subscribe<RoundStartIntroBegin>(ev =>
            {
                Log($"RoundStartIntroBegin → SpawnBadge (lifetime={ev.DurationSec}s)");
                SpawnBadge(ev.DurationSec);
            });
        }

        private void SpawnBadge(float lifetime)
        {
            if (roundStartBadgePrefab == null) return;

            Transform anchor = roundStartBadgeAnchor;
            if (anchor == null)
            {
                var canvas = FindFirstObjectByType<Canvas>();
                if (canvas != null) anchor = canvas.transform;
            }
            if (anchor == null)
            {
                Log("no anchor and no Canvas found, skipping");
                return;
            }

            // Passing false for worldPositionStays keeps the prefab's local values relative to the
            // anchor instead of preserving its world pose.
            var go = Instantiate(roundStartBadgePrefab, anchor, false);

            // anchor center 配置 (RectTransform anchor=center, anchoredPosition=zero)
            if (go.transform is RectTransform rt)
            {
                // For UI prefabs the RectTransform is forced to a centred anchor and pivot, zero
                // offset, no rotation and unit scale, so the badge sits at the anchor's centre
                // whatever the prefab stored.
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot     = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = Vector2.zero;
                rt.localRotation = Quaternion.identity;
                rt.localScale    = Vector3.one;
            }

            // Destroy with a delay only schedules removal; a lifetime of 0 removes the badge right
            // after the current update.
            Destroy(go, lifetime);
            Log($"instantiated under '{anchor.name}', lifetime={lifetime}s");
        }
    }
}
