using Blackjack.Adapters;

namespace Blackjack.Views.Panels
{
    /// <summary>
    /// WaitingPanel 等をセッションにバインド / アンバインドするためのインターフェース。
    /// </summary>
    public interface IGamePanel
    {
        /// <summary>
        /// Binding only stores the session; the visible state follows on the next Update.
        /// </summary>
        void Bind(IGameSession session);
        void Unbind();
    }
}
