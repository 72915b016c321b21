/*
 * Ends the scoreboard stage in the same handler that receives its ScoreBoardBegin, so this
 * component gives that stage no time of its own.
 */
using Reversi.Adapters.Fsm;

namespace Reversi.Views
{
    /// <summary>
    /// intermission のスコアボード段階。開始を受けたら即座に終了を送出する。
    /// </summary>
    public sealed class IntermissionLifecycleStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            this.Subscribe<ScoreBoardBegin>(_ =>
            {
                this.Bus.Publish(new ScoreBoardEnd());
            });
        }
    }
}
