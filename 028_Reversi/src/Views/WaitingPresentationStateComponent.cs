/*
 * Hides every direct child of Canvas/Game/TopBar at bind time by setting its scale to zero. The
 * children then pop in with a staggered ease once, on MatchingDisplayEnd or on entering any phase
 * other than Waiting, whichever comes first. While matching is displayed, the centre badge shows
 * the localized matching text, which is cleared on MatchingDisplayEnd. Bind-time scales are kept
 * in a list parallel to the targets, so the pop-in end and OnDestroy can restore them.
 */
using System.Collections;
using System.Collections.Generic;
using Reversi.Adapters.Fsm;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Waiting 常設表示。
    /// TopBar 配下の要素を非表示で初期化し、マッチング表示 End の受領または Waiting 以外への
    /// 遷移でポップインさせる。マッチング中は中央バッジにマッチング表示を出す。
    /// </summary>
    public sealed class WaitingPresentationStateComponent : StateComponentBase
    {
        [Tooltip("ポップイン 1 要素のスケールイン時間 (秒)。")]
        [SerializeField] private float popDurationSec = 0.35f;

        [Tooltip("要素間のポップイン開始ずらし (秒)。")]
        [SerializeField] private float popStaggerSec = 0.06f;

        /// <summary>
        /// Index-aligned with baseScales; both lists are filled only in OnBind.
        /// </summary>
        private readonly List<Transform> popTargets = new List<Transform>(8);
        private readonly List<Vector3> baseScales = new List<Vector3>(8);
        /// <summary>
        /// Makes Reveal run at most once per component lifetime, even when both trigger events
        /// arrive.
        /// </summary>
        private bool revealed;
        private Coroutine popRoutine;

        protected override void OnBind()
        {
            // TopBar 配下を非表示（スケール 0）で初期化する
            var topBar = GameObject.Find("Canvas/Game/TopBar");
            if (topBar != null)
            {
                foreach (Transform child in topBar.transform)
                {
                    popTargets.Add(child);
                    baseScales.Add(child.localScale);
                    child.localScale = Vector3.zero;
                }
            }

            Subscribe<MatchingDisplayBegin>(_ =>
            {
                Presenter.Badge.Show(L10n.T("matching_label"), null);
            });
            Subscribe<MatchingDisplayEnd>(_ =>
            {
                Presenter.Badge.Clear();
                Reveal();
            });
            Subscribe<PhaseEnter>(ev =>
            {
                // Waiting 以外への到達も表示開始の契機とする。
                if (ev.Phase != ReversiPhase.Waiting) Reveal();
            });
        }

        private void Reveal()
        {
            if (revealed) return;
            revealed = true;
            if (popTargets.Count > 0)
            {
                popRoutine = StartCoroutine(PopIn());
            }
        }

        private IEnumerator PopIn()
        {
            var elapsed = 0f;
            // Example: five children with the defaults give 0.35 + 0.06 * 4 = 0.59 seconds in
            // total.
            var total = popDurationSec + popStaggerSec * (popTargets.Count - 1);
            while (elapsed < total)
            {
                elapsed += Time.deltaTime;
                for (var i = 0; i < popTargets.Count; i++)
                {
                    // Children destroyed since bind are skipped.
                    if (popTargets[i] == null) continue;
                    // Each child starts popStaggerSec later than the one before; until then t
                    // clamps to 0, where u is 0, so the child stays hidden.
                    var t = Mathf.Clamp01((elapsed - popStaggerSec * i) / popDurationSec);
                    // easeOutBack 風の軽い弾み
                    float s = t - 1f;
                    const float back = 1.70158f;
                    var u = 1f + (back + 1f) * s * s * s + back * s * s;
                    popTargets[i].localScale = baseScales[i] * Mathf.Max(0f, u);
                }
                yield return null;
            }
            RestoreScales();
            popRoutine = null;
        }

        private void RestoreScales()
        {
            for (var i = 0; i < popTargets.Count; i++)
            {
                if (popTargets[i] != null) popTargets[i].localScale = baseScales[i];
            }
        }

        protected override void OnDestroy()
        {
            // Every child is snapped back to its bind-time scale, so a pop-in cut short does not
            // leave TopBar elements small or hidden.
            if (popRoutine != null) StopCoroutine(popRoutine);
            RestoreScales();
            base.OnDestroy();
        }
    }
}
