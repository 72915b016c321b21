using Minigame.Shell.Fsm;

namespace Reversi.Adapters.Fsm
{
    /// <summary>共通 EventBus 実装 (Adapters.Fsm.EventBus の型名だけ差し替え)。</summary>
    public sealed class ReversiEventBus : EventBus { }
}
