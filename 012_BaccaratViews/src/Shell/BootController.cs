using Baccarat.Settings;
using Minigame.Shell;
using Minigame.Shell.Audio;
using Minigame.Shell.Boundary;
using UnityEngine;

namespace Baccarat.Shell
{
    /// <summary>
    /// 起動用 Boot Scene。前回の PendingSession / PendingResult をクリアし、アセットプロファイルから
    /// Gate を注入して BootGate を通す。URL に ?mode= があり部屋コードが読めれば Game へ、なければ Title へ。
    /// </summary>
    public sealed class BootController : MonoBehaviour
    {
        [Tooltip("このゲームの GameIdentity.asset を直接参照 (統合 Resources 同名衝突回避)。")]
        [SerializeField] private GameIdentity gameIdentity;
        [SerializeField] private string titleSceneName = "Title";
        [SerializeField] private string gameSceneName = "Game";

        private void Awake()
        {
            if (gameIdentity != null) GameIdentity.SetActive(gameIdentity);
            // The toggles are read once here; LoadActive never returns null (it falls back to defaults).
            var profile = BaccaratAssetProfile.LoadActive();
            bool mmfOn = profile.enableMMFeedbacks, bgmOn = profile.enableBGM, seOn = profile.enableSE;
            AudioGate.SetProviders(() => bgmOn, () => seOn);
            FenmeLia.Shared.Views.FeedbackGate.SetProvider(() => mmfOn);
            PendingSession.Set(null);
            PendingResult.Clear();
            LauncherProfile.Capture();
            BootGate.MarkBooted();
        }

        private void Start()
        {
            var launch = LauncherBridge.ReadSession();
            string url = Application.absoluteURL ?? "";
            // Both a mode query parameter and a room code are needed to skip the title.
            bool viaLauncher = (url.Contains("?mode=") || url.Contains("&mode=")) && !string.IsNullOrEmpty(launch.RoomCode);
            if (viaLauncher) PendingSession.Set(launch);
            SceneRouter.Load(viaLauncher ? gameSceneName : titleSceneName);
        }
    }
}
