/*
 * Declares read-only session state and the contract for a presenter that applies server moves,
 * passes, board snapshots and input arming.
 */
namespace Reversi.Adapters
{
    // 読み取り専用のセッションビュー。
    public interface IGameSessionView
    {
        int MyColor       { get; }
        int WinningColor  { get; }
        int WinReason     { get; }
        string PhaseName  { get; }
    }

    // サーバ盤面 Presenter の公開契約。
    public interface IServerBoardPresenter
    {
        /// <summary>
        /// Hands the presenter a callback that takes a cell index, the same int form used for cells
        /// below.
        /// </summary>
        void BindPlaceSender(System.Action<int> placeSender);
        bool ApplyServerMove(int cell, int color, System.Collections.Generic.IReadOnlyList<int> flips);
        void PlayServerPass(int color, bool isOpponent);
        void ArmInput(int color, System.Collections.Generic.IReadOnlyList<int> legalCells);

        void SyncBoardSnapshot(byte[] board);

        void PlayOpponentSwap(string newOpponentName, System.Action onDone);
    }
}
