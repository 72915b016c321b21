namespace Roulette.Adapters
{
// 各ゲーム専用。サーバ側の定数と値同期。
public static class GameConstants
{
    // server の room 名
    public const string RoomName = "roulette";
    // Colyseus エンドポイント
    public const string DefaultEndpoint = "ws://localhost:2567";
    /// <summary>
    /// Must stay equal to the server's starting chips.
    /// </summary>
    public const int InitialChips = 100;
    // server state phase 文字列 (サーバ schema の phase 値と一致させる)
    public const string PhaseWaiting = "waiting";
    /// <summary>
    /// These strings must match the literals in ColyseusPvpSession.MapPhase, which compares against
    /// them directly.
    /// </summary>
    public const string PhaseBetting = "betting";
    public const string PhaseSpinning = "spinning";
    public const string PhasePayout = "payout";
    public const string PhaseIntermission = "intermission";
    public const string PhaseClosed = "closed";
}
}
