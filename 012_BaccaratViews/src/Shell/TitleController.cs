/*
 * Runs the title screen: a scene reached before Boot has finished sends the player back to Boot,
 * and otherwise the PLAY and EXIT buttons are wired. PLAY builds a Pvp session from the launch
 * data with the typed room code, trimmed and upper-cased, then loads the Game scene. EXIT reports
 * an exit for the launch session and quits. Launch uses the launcher profile's player name while
 * that profile is active.
 */
using Baccarat.Boundary;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Baccarat.Shell
{
    /// <summary>
    /// Title: PLAY で共有テーブルへ (部屋コード入力があればその部屋、空ならマッチメイク)、EXIT で終了通知して終了。
    /// </summary>
    public sealed class TitleController : MonoBehaviour
    {
        [SerializeField] private string gameSceneName = "Game";
        [SerializeField] private string bootSceneName = "Boot";
        [SerializeField] private Button playButton;
        [SerializeField] private TMP_InputField roomCodeInput;
        [SerializeField] private Button exitButton;

        private void Awake()
        {
            // Returning here skips the button wiring, so a title opened too early stays inert
            // while Boot loads.
            if (!BootGate.HasBooted) { SceneRouter.Load(bootSceneName); return; }
            if (playButton != null) playButton.onClick.AddListener(OnPlay);
            if (exitButton != null) exitButton.onClick.AddListener(OnExit);
        }

        private void OnPlay()
        {
            var launch = Launch();
            // An empty code becomes "AUTO" in the session, which joins any open table.
            string code = roomCodeInput != null ? roomCodeInput.text.Trim().ToUpperInvariant() : "";
            PendingSession.Set(new LauncherSession(launch.PlayerName, LaunchMode.Pvp, code, launch.ServerEndpoint, launch.LauncherCurrentPoint));
            SceneRouter.Load(gameSceneName);
        }

        private void OnExit()
        {
            ResultReporter.ReportExit(Launch());
            Application.Quit();
        }

        /// <summary>起動情報。ランチャーが名前をくれていればその名前で (ゲームもその名前で入室する)。</summary>
        private static LauncherSession Launch()
        {
            var s = LauncherBridge.ReadSession();
            return LauncherProfile.IsActive ? new LauncherSession(LauncherProfile.PlayerName, s.Mode, s.RoomCode, s.ServerEndpoint, s.LauncherCurrentPoint) : s;
        }
    }
}
