/*
 * Answers each CountRevealBegin at once with a CountRevealEnd carrying the board's black and white
 * disc counts, read from the board presenter at that moment.
 */
using Reversi.Adapters.Fsm;
using Reversi.Logic;

namespace Reversi.Views
{
    /// <summary>
    /// Showdown の石数報告。CountRevealBegin に対し、盤上の黒・白の石数を添えて CountRevealEnd を返す。
    /// </summary>
    public sealed class ShowdownPresentationStateComponent : StateComponentBase
    {
        protected override void OnBind()
        {
            Subscribe<CountRevealBegin>(_ => Bus.Publish(new CountRevealEnd(
                Presenter.Board.CountOf(DiscColor.Black),
                Presenter.Board.CountOf(DiscColor.White))));
        }
    }
}
