/*
 * Handles Setup's presentation events and answers each Begin with its matching End. It scales the
 * board in once, clears the previous match's hints and discs, announces the local colour in the
 * centre badge, and spawns the start badge. The start badge appears at most once per
 * MatchingDisplayEnd. StartBadgeEnd from the watcher and ColorAnnounceEnd are published only while
 * the session phase is still setup. CancelIntro lets SetupForceCompleteStateComponent stop the
 * intro, and OnDestroy restores the board's scale.
 */
using System.Collections;
using Reversi.Adapters.Fsm;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Setup 常設表示。盤イントロ演出、盤の掃除、自色告知、始点バッジの表示を担う。
    /// 始点バッジは消失（または生存秒数 + 2 秒の上限）を検知して StartBadgeEnd を通知する。
    /// </summary>
    public sealed class SetupPresentationStateComponent : StateComponentBase
    {
        /// <summary>
        /// Integer colour codes as the session reports them; any non-zero value other than
        /// ColorBlack gets the white label.
        /// </summary>
        private const int ColorNone = 0;
        private const int ColorBlack = 1;

        [Tooltip("盤イントロのスケールイン時間 (秒)。")]
        [SerializeField] private float introDurationSec = 0.55f;

        private Transform boardRoot;
        private Vector3 baseScale = Vector3.one;
        /// <summary>
        /// Set when the intro starts and never reset, so a later BoardIntroBegin gets an immediate
        /// BoardIntroEnd without animating.
        /// </summary>
        private bool introPlayed;
        private Coroutine introRoutine;
        // マッチング表示 End 受領後の最初の StartBadgeBegin でのみ始点バッジを出す。
        private bool pendingStartBadge;

        protected override void OnBind()
        {
            // The board is looked up by name once at bind time; if it is not found, PlayIntro just
            // publishes BoardIntroEnd.
            var board = GameObject.Find("PF_Chessboard");
            if (board != null)
            {
                boardRoot = board.transform;
                // This bind-time scale is the target for ScaleIn, CancelIntro and OnDestroy.
                baseScale = boardRoot.localScale;
                // イントロ前は盤を不可視にしておく（スケールイン表現）
                boardRoot.localScale = Vector3.zero;
            }

            Subscribe<MatchingDisplayEnd>(_ => pendingStartBadge = true);

            Subscribe<StartBadgeBegin>(_ =>
            {
                var view = Presenter.PopBadges;
                GameObject spawned = null;
                if (pendingStartBadge && view != null)
                {
                    pendingStartBadge = false;
                    spawned = view.SpawnStartBadge();
                }
                // When nothing was spawned (no pending badge, no view, or a null spawn result),
                // End is published at once so the sequence continues.
                if (spawned == null)
                {
                    Bus.Publish(new StartBadgeEnd());
                    return;
                }
                StartCoroutine(EndWhenStartBadgeGone(spawned, view.StartLifetimeSec));
            });
            Subscribe<BoardIntroBegin>(_ => PlayIntro());
            Subscribe<BoardCleanupBegin>(_ =>
            {
                // 次試合入りで前試合の残骸を掃除
                Presenter.Board.ClearHints();
                Presenter.Board.ClearDiscs();
                Bus.Publish(new BoardCleanupEnd());
            });
            Subscribe<ColorAnnounceBegin>(_ =>
            {
                var myColor = Session?.MyColor ?? ColorNone;
                if (myColor == ColorNone)
                {
                    Bus.Publish(new ColorAnnounceEnd()); // 自色未配布（保険）
                    return;
                }
                var name = L10n.T(myColor == ColorBlack ? "black_label" : "white_label");
                // 自色告知を中央バッジで「自分の色: ●●」の 1 行として表示する。
                Presenter.Badge.Show(L10n.T("your_color_label") + ": " + name, () =>
                {
                    // 表示中に Setup を脱していたら End は出さない。
                    if (Session?.PhaseName == "setup") Bus.Publish(new ColorAnnounceEnd());
                });
            });
        }

        // 始点バッジの消失を検知して StartBadgeEnd を通知する。
        // 生存秒数 + 2 秒を検知上限とし、消えない場合でも必ず終了させる。
        private IEnumerator EndWhenStartBadgeGone(GameObject badge, float lifetimeSec)
        {
            // With the default 2-second lifetime, the watcher gives up after 4 seconds even if the
            // badge still exists.
            var timeout = lifetimeSec + 2f;
            var elapsed = 0f;
            while (badge != null && elapsed < timeout)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (Session?.PhaseName == "setup") Bus.Publish(new StartBadgeEnd());
        }

        /// <summary>Setup 離脱時の強制完了（SetupForceCompleteStateComponent から呼ぶ）。</summary>
        public void CancelIntro()
        {
            if (introRoutine != null)
            {
                StopCoroutine(introRoutine);
                introRoutine = null;
            }
            // The scale is restored only if the intro started; otherwise the board keeps the zero
            // scale set in OnBind.
            if (boardRoot != null && introPlayed)
            {
                boardRoot.localScale = baseScale;
            }
        }

        private void PlayIntro()
        {
            if (introPlayed || boardRoot == null)
            {
                Bus.Publish(new BoardIntroEnd());
                return;
            }
            introPlayed = true;
            introRoutine = StartCoroutine(ScaleIn());
        }

        private IEnumerator ScaleIn()
        {
            var elapsed = 0f;
            while (elapsed < introDurationSec)
            {
                elapsed += Time.deltaTime;
                // Example: with the 0.55-second default, at 0.275 seconds t is 0.5, s is -0.5 and
                // u is about 1.09, a slight overshoot; t of 0 gives u of 0 and t of 1 gives u of
                // 1.
                var t = Mathf.Clamp01(elapsed / introDurationSec);
                // easeOutBack 風の軽い弾み
                float s = t - 1f;
                const float back = 1.70158f;
                var u = 1f + (back + 1f) * s * s * s + back * s * s;
                boardRoot.localScale = baseScale * Mathf.Max(0f, u);
                yield return null;
            }
            // When introDurationSec is 0 or less, the loop never runs and this line alone sets the
            // final scale.
            boardRoot.localScale = baseScale;
            introRoutine = null;
            Bus.Publish(new BoardIntroEnd());
        }

        protected override void OnDestroy()
        {
            if (boardRoot != null)
            {
                boardRoot.localScale = baseScale;
            }
            base.OnDestroy();
        }
    }
}
