using Minigame.Shell.Fsm;

namespace Poker.Adapters
{
    /// <summary>
    /// Poker 专属的 <see cref="EventBus"/>.
    /// </summary>
    public sealed class PokerEventBus : EventBus
    {
        /// <summary>
        /// Adds nothing to EventBus; it exists as a distinct type for the poker table.
        /// </summary>
        public PokerEventBus() { }
    }
}
