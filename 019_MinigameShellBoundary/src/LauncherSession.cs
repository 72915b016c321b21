/*
 * Immutable record of one launch's parameters. The constructor fills in missing values, so readers
 * never see an empty player name or server endpoint, nor a null room code.
 */
using UnityEngine;

namespace Minigame.Shell.Boundary
{
    public enum LaunchMode { Solo, Pvp, CreateRoom }

    /// <summary>
    /// Launcher から受領したセッション情報。
    ///   ?player=Player1&amp;mode=solo&amp;room=...&amp;server=wss://...&amp;currentPoint=...
    /// （room / server / currentPoint は任意）
    /// - LauncherCurrentPoint = -1 は「受領していない」を意味する
    /// </summary>
    public sealed class LauncherSession
    {
        public string PlayerName { get; }
        public LaunchMode Mode { get; }
        public string RoomCode { get; }
        public string ServerEndpoint { get; }
        /// <summary>currentPoint（現在ポイント・数値 / -1 = 未受領）。</summary>
        public int LauncherCurrentPoint { get; }

        public LauncherSession(string playerName, LaunchMode mode, string roomCode, string serverEndpoint,
                               int launcherCurrentPoint = -1)
        {
            // This is the same "Player" default ReadSession uses, so LauncherProfile's check for
            // that literal also covers sessions built with an empty name.
            PlayerName = string.IsNullOrEmpty(playerName) ? "Player" : playerName;
            Mode = mode;
            RoomCode = roomCode ?? "";
            // 空なら URL から導出 (DefaultServerEndpoint)
            ServerEndpoint = string.IsNullOrEmpty(serverEndpoint) ? LauncherBridge.DefaultServerEndpoint() : serverEndpoint;
            LauncherCurrentPoint = launcherCurrentPoint;
        }
    }
}
