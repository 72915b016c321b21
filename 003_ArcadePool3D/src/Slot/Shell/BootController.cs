/*
 * Boot-scene entry point that prepares shared services and then routes to the next scene. Awake
 * registers the game identity, gives the audio and effect gates their on/off providers, empties
 * the session and result handoff slots, captures launcher values, marks boot as done and removes
 * any leftover slot player. Start then runs a coroutine that waits the minimum splash time and
 * reads the launcher session. It loads the game scene directly only when the URL carries a mode
 * parameter and a room code; otherwise it loads the title scene.
 */
using System.Collections;
using UnityEngine;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Minigame.Shell.Audio;
using FenmeLia.Shared.Views;

namespace Slot.Shell
{
    /// <summary>
    /// Boot シーン構成。
    /// 音/演出の供給源と受け渡し器を初期化し、最低表示時間を満たしてから
    /// Title（起動 URL にセッションがあればゲーム）へ遷移する。
    /// </summary>
    public sealed class BootController : MonoBehaviour
    {
        [SerializeField] private string titleSceneName = "Title";
        [SerializeField] private string gameSceneName = "Game";

        [Tooltip("起動からシーン遷移までの最低待機時間 (秒)。0 で即遷移。")]
        [SerializeField] private float minSplashSeconds = 0.0f;

        [Tooltip("このゲームの GameIdentity.asset を直接参照 (統合 Resources 同名衝突回避)。")]
        [SerializeField] private GameIdentity gameIdentity;

        [Tooltip("音/演出の variant flag 源 (任意)。未設定なら Desktop 既定 (全 ON)。\nブラウザ(WebGL)ビルドでは profile に関係なく音・パーティクルを強制 OFF する。")]
        [SerializeField] private Mirelix.SlotAssetProfile audioProfile;

        private void Awake()
        {
            // GameIdentity 配線: 設定されていれば登録する。
            if (gameIdentity != null)
            {
                GameIdentity.SetActive(gameIdentity);
            }

            // オーディオ/演出 オン/オフの集約源 (Slot は AudioProfile/MMF variant flag)。
            // profile 未設定時はオンに倒す。
            bool mmfOn = audioProfile == null || audioProfile.enableMMFeedbacks;
            bool bgmOn = audioProfile == null || audioProfile.enableBGM;
            bool seOn = audioProfile == null || audioProfile.enableSE;

            // BGM/SE: このゲームの供給源を差し込む。
            AudioGate.SetProviders(() => bgmOn, () => seOn);

            // パーティクル/視覚演出 (MMF_Player): FenmeLia.Shared.Views.FeedbackGate へ登録。
            FeedbackGate.SetProvider(() => mmfOn);

            // Boot が必ず先頭: 起動時点で受け渡し器を空にする (前遷移の残骸を残さない)。
            PendingSession.Set(null);
            PendingResult.Clear();
            SlotLauncherStake.Clear();

            // 起動時の一度きりの値を LauncherProfile へ取り込む。
            LauncherProfile.Capture();

            // Boot を通過したことを BootGate に記録する。
            BootGate.MarkBooted();

            // 残っている SlotPlayer を破棄する。
            if (Mirelix.SlotPlayer.Instance != null)
            {
                Destroy(Mirelix.SlotPlayer.Instance.gameObject);
            }
        }

        private void Start()
        {
            StartCoroutine(BootRoutine());
        }

        private IEnumerator BootRoutine()
        {
            // A zero or negative value skips the wait entirely.
            if (minSplashSeconds > 0f)
            {
                yield return new WaitForSeconds(minSplashSeconds);
            }

            yield return ForceEnglishLocaleOnWeb();

            // 起動解析:
            //   URL に mode= が含まれ、ルームコードがある場合のみセッションを渡してゲームへ直接遷移する。
            //   それ以外は Title へ遷移する。
            var session = LauncherBridge.ReadSession();
            var url = Application.absoluteURL ?? "";
            // Matching only '?mode=' or '&mode=' avoids hits on parameter names that merely end in
            // mode.
            bool hasHostMode = url.Contains("?mode=") || url.Contains("&mode=");
            // If mode is present but RoomCode is empty, the flow still goes to Title.
            if (hasHostMode && !string.IsNullOrEmpty(session.RoomCode))
            {
                PendingSession.Set(session);

                Minigame.Shell.SceneRouter.Load(gameSceneName);
                yield break;
            }

            Minigame.Shell.SceneRouter.Load(titleSceneName);
        }

        private IEnumerator ForceEnglishLocaleOnWeb()
        {
            yield break;
        }
    }
}
