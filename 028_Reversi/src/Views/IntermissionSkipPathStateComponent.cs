/*
 * When the phase enters Intermission, writes a log line if a winning color is set while the
 * central badge has no text. Nothing on screen changes, and the check is skipped when there is no
 * badge or no session.
 */
using Reversi.Adapters.Fsm;
using UnityEngine;

namespace Reversi.Views
{
    /// <summary>
    /// intermission 入場時に、勝者が決まっているのに中央バッジが表示されていない場合
    /// (showdown 演出が skip された場合) をログに残す。
    /// </summary>
    public sealed class IntermissionSkipPathStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            this.Subscribe<PhaseEnter>(ev =>
            {
                if (ev.Phase != ReversiPhase.Intermission)
                {
                    return;
                }

                if (this.Presenter.Badge == null)
                {
                    return;
                }

                // WinningColor 0 means no winner, so drawn or unfinished rounds are never logged.
                if (this.Session != null && this.Session.WinningColor != 0 && !this.Presenter.Badge.HasText)
                {
                    Debug.Log("[IntermissionSkipPath] showdown 演出が skip された回 (WinnerBadge 未表示のまま intermission 入場)");
                }
            });
        }
    }
}
