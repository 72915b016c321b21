/*
 * Spawns the start badge or one of three result badges from serialized prefabs under a host
 * transform, centres it, optionally rekeys its LocalizedBadgeText children, and schedules its
 * destruction after a per-kind lifetime. It returns the spawned GameObject, or null when the
 * prefab slot is empty, FeedbackGate.IsEnabled is false, or no host can be found. The state
 * components that call it use that null to take a fallback path, and they watch the returned
 * object to learn when it has been destroyed.
 */
using Reversi.Shell;
using UnityEngine;
using TMPro;

namespace Reversi.Views
{
    /// <summary>
    /// 開始・結果バッジ演出。
    /// 専用 prefab を Canvas/Game（または host）の中央に生成し、生存秒数の経過で自己破棄させる。
    /// FeedbackGate が無効な場合は生成しない。
    /// </summary>
    public sealed class BadgePopView : MonoBehaviour
    {
        /// <summary>結果バッジの種類。</summary>
        public enum ResultKind
        {
            /// <summary>勝利バッジ。</summary>
            Win,
            /// <summary>敗北バッジ。</summary>
            Lose,
            /// <summary>引き分けバッジ。</summary>
            Draw,
        }

        [Header("Prefabs (Assets/Reversi/Prefabs/Badges/)")]
        [SerializeField] private GameObject startBadgePrefab;
        /// <summary>
        /// SpawnResult picks one of these three by ResultKind, so an empty slot makes that result
        /// spawn nothing.
        /// </summary>
        [SerializeField] private GameObject winBadgePrefab;
        [SerializeField] private GameObject loseBadgePrefab;
        [SerializeField] private GameObject drawBadgePrefab;

        /// <summary>
        /// Once Spawn resolves a host, it is cached in this field, so the scene lookup is not
        /// repeated.
        /// </summary>
        [Tooltip("spawn 先 (未割当なら Canvas/Game を自動解決)。")]
        [SerializeField] private Transform host;

        [Header("Lifetime (= 表示秒数。破棄を executor が観測して End を publish する — 2026-06-12 v17 仕様 2 秒)")]
        [SerializeField] private float startLifetimeSec = 2.0f;
        [SerializeField] private float resultLifetimeSec = 2.0f;
        /// <summary>始点バッジの生存秒数（0 なら破棄しない）。</summary>
        public float StartLifetimeSec => startLifetimeSec;
        /// <summary>結果バッジの生存秒数。</summary>
        public float ResultLifetimeSec => resultLifetimeSec;

        /// <summary>始点バッジを生成する。</summary>
        public GameObject SpawnStartBadge()
        {
            return Spawn(startBadgePrefab, startLifetimeSec);
        }

        /// <summary>
        /// 結果バッジを生成する。overrideKey を指定すると子の LocalizedBadgeText のキーを差し替える。
        /// </summary>
        public GameObject SpawnResult(ResultKind kind, string overrideKey = null)
        {
            // Any value that is neither Win nor Lose falls through to the draw prefab.
            var prefab = kind == ResultKind.Win ? winBadgePrefab
                       : kind == ResultKind.Lose ? loseBadgePrefab
                       : drawBadgePrefab;
            return Spawn(prefab, resultLifetimeSec, overrideKey);
        }

        /// <summary>
        /// バッジ共通生成: host 中央に配置し、lifetimeSec &gt; 0 なら経過後に破棄する。
        /// </summary>
        private GameObject Spawn(GameObject prefab, float lifetimeSec, string overrideKey = null)
        {
            // These checks run before the host lookup, so a disabled gate or an empty slot never
            // triggers a scene search.
            if (prefab == null) return null;
            if (!FeedbackGate.IsEnabled) return null;
            if (host == null)
            {
                var canvasGame = GameObject.Find("Canvas/Game");
                if (canvasGame != null) host = canvasGame.transform;
            }
            if (host == null) return null;
            // With worldPositionStays false, the prefab's local values are kept relative to the
            // host, and the lines below then force a centred layout.
            var go = Object.Instantiate(prefab, host, false);
            var rt = go.transform as RectTransform;
            if (rt != null)
            {
                // Centre anchors and pivot with a zero anchored position put the badge in the
                // middle of the host rect, whatever the prefab's own layout is.
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = Vector2.zero;
                rt.localRotation = Quaternion.identity;
                rt.localScale = Vector3.one;
            }
            else
            {
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
            }
            if (!string.IsNullOrEmpty(overrideKey))
            {
                // includeInactive is true, so text on disabled children is also rekeyed.
                foreach (var t in go.GetComponentsInChildren<LocalizedBadgeText>(true)) t.SetKey(overrideKey);
            }
            // Callers poll the returned reference, which compares equal to null once Unity has
            // destroyed the object.
            if (lifetimeSec > 0f) Object.Destroy(go, lifetimeSec);
            return go;
        }
    }
}
