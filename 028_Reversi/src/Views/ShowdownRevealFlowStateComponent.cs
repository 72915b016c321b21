/*
 * Turns the session's result into a badge when WinnerBadgeBegin arrives and publishes
 * WinnerBadgeEnd once it is done. A result prefab from BadgePopView is preferred, and a coroutine
 * polls for its destruction. If no prefab can be spawned, the localized text from BuildWinnerText
 * goes to the centre badge, and its fade-in callback ends the step. On both paths, WinnerBadgeEnd
 * is published only while the phase is still showdown and carries the Winner from the begin event.
 */
using System.Collections;
using Reversi.Adapters.Fsm;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// Showdown 出口バッジ主軸 = 勝敗バッジ表示 + 完了通知。
    /// 結果演出の専用 prefab を生成し、その消失を待って WinnerBadgeEnd を通知する。
    /// 生成できない場合は中央バッジにテキストを表示してフォールバックする。
    /// </summary>
    public sealed class ShowdownRevealFlowStateComponent : StateComponentBase
    {
        /// <summary>
        /// Integer codes as the session reports them for colours and the win reason.
        /// </summary>
        private const int ColorNone = 0;
        private const int ColorBlack = 1;
        private const int ColorDraw = 3;
        private const int WinReasonForfeit = 2;

        protected override void OnBind()
        {
            Subscribe<WinnerBadgeBegin>(ev =>
            {
                var winColor = Session?.WinningColor ?? ColorNone;
                var reason = Session?.WinReason ?? 0;
                var myColor = Session?.MyColor ?? ColorNone;
                var text = BuildWinnerText(winColor, reason, myColor);
                Debug.Log($"[ShowdownRevealFlow] WinnerBadge: color={winColor} reason={reason} → \"{text}\"");
                var resultBadge = TrySpawnResultBadge(winColor, reason, myColor);
                if (resultBadge != null)
                {
                    StartCoroutine(EndWhenBadgeGone(resultBadge, ev));
                    return;
                }
                // 結果演出が出せない場合のみ従来の CenterBadgeView フォールバック
                Presenter.Badge.Show(text, () =>
                {
                    if (Session?.PhaseName == "showdown")
                        Bus.Publish(new WinnerBadgeEnd(ev.Winner));
                });
            });
        }

        // 勝敗に応じた結果演出 prefab を生成する。
        private GameObject TrySpawnResultBadge(int winningColor, int winReason, int myColor)
        {
            var view = Presenter.PopBadges;
            if (view == null) return null;
            // A draw shows its badge even when the local colour is unknown.
            if (winningColor == ColorDraw)
                return view.SpawnResult(BadgePopView.ResultKind.Draw);
            // 自色未配布ならバッジを出さない。
            if (myColor == ColorNone) return null;
            // Example: with myColor 1, winningColor 1 and reason 2, the win badge is rekeyed to
            // forfeit_label; any other non-draw winningColor gives the lose badge.
            if (winningColor == myColor)
                return view.SpawnResult(BadgePopView.ResultKind.Win,
                    winReason == WinReasonForfeit ? "forfeit_label" : null);
            return view.SpawnResult(BadgePopView.ResultKind.Lose);
        }

        // 結果バッジの消失（または生存秒数 + 2 秒の上限）を待って WinnerBadgeEnd を通知する。
        private IEnumerator EndWhenBadgeGone(GameObject badge, WinnerBadgeBegin ev)
        {
            // Example: with a 2-second result lifetime the watcher stops after 4 seconds; without
            // a view it assumes 2 seconds.
            var timeout = (Presenter.PopBadges != null ? Presenter.PopBadges.ResultLifetimeSec : 2.0f) + 2.0f;
            var elapsed = 0f;
            while (badge != null && elapsed < timeout)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (Session?.PhaseName == "showdown")
                Bus.Publish(new WinnerBadgeEnd(ev.Winner));
        }

        /// <summary>
        /// Follows the same choices as TrySpawnResultBadge but always returns text; without a local
        /// colour it names the winner neutrally, treating any code other than 1 as white.
        /// </summary>
        private static string BuildWinnerText(int winningColor, int winReason, int myColor)
        {
            if (winningColor == ColorDraw) return L10n.T("draw_label");
            if (myColor != ColorNone && winningColor == myColor)
            {
                return L10n.T(winReason == WinReasonForfeit ? "forfeit_label" : "win_label");
            }
            if (myColor != ColorNone)
                return L10n.T("lose_label");
            // 自色未配布（保険）: 中立表現にフォールバック
            return L10n.T(winningColor == ColorBlack ? "black_label" : "white_label") + " " + L10n.T("win_label");
        }

        internal static string Localize(string key)
        {
            return L10n.T(key);
        }
    }
}
