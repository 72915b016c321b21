/*
 * Resets shared shell state once at startup and then picks the first scene. Awake sets the active
 * game identity, opens the audio and feedback gates, clears any pending session and result,
 * captures the launcher profile and marks the app as booted. Start then runs a coroutine that may
 * wait, reads the launcher session and loads either the game scene or the title scene.
 */
using Minigame.Shell;
using Minigame.Shell.Audio;
using UnityEngine;
using System.Collections;
using FenmeLia.Shared.Views;
using Minigame.Shell.Boundary;

namespace Roulette.Views
{
    /// <summary>
    /// 起動 Scene (Boot)。
    /// URL に <c>?mode=</c> があり、roomCode 付きの LauncherSession が読めた場合は
    /// それを保持して Title を経ずに直接 Game にルートする。それ以外は <c>titleSceneName</c> (= Title) へ。
    /// </summary>
    public sealed class BootController : MonoBehaviour
    {
        [SerializeField] private float minSplashSeconds = 0f;
        [SerializeField] private string titleSceneName = "Title";
        [SerializeField] private string gameSceneName = "Game";
        [Tooltip("このゲームの GameIdentity.asset を直接参照 (統合 Resources 同名衝突回避)。")]
        [SerializeField] private GameIdentity gameIdentity;

        private void Awake()
        {
            // asset を直接注入（Resources.Load だと同名 "GameIdentity" の別ゲーム識別を引く恐れがある）。
            if (gameIdentity != null) GameIdentity.SetActive(gameIdentity);
            AudioGate.SetProviders(() => true, () => true);
            // Feedback の provider は常に通す。
            FenmeLia.Shared.Views.FeedbackGate.SetProvider(() => true);
            // Cleared here so the title path always starts with no pending session; only the
            // launcher branch below sets one again.
            PendingSession.Set(null);
            PendingResult.Clear();
            LauncherProfile.Capture();
            // RouletteGame.Start checks this flag and sends the player back to the boot scene when
            // it is missing.
            BootGate.MarkBooted();
        }

        private void Start() => StartCoroutine(BootRoutine());

        private IEnumerator BootRoutine()
        {
            if (minSplashSeconds > 0f)
                yield return new WaitForSeconds(minSplashSeconds);

            yield return ForceEnglishLocaleOnWeb();

            var launch = LauncherBridge.ReadSession();
            // launcher からの直接起動 = query に mode があり、roomCode 付きのセッションが読めた場合。
            string url = Application.absoluteURL ?? "";
            // Both separators are accepted, so the mode parameter may come first or later in the
            // query; for example ?room=ab&mode=pvp matches through "&mode=". A session without a
            // room code still falls through to the title scene.
            bool hasLauncherContext = (url.Contains("?mode=") || url.Contains("&mode="))
                                      && launch != null
                                      && !string.IsNullOrEmpty(launch.RoomCode);
            if (hasLauncherContext)
            {
                // 直接経路 (?mode=...) を保持した状態でゲーム画面へ
                PendingSession.Set(launch);
                SceneRouter.Load(gameSceneName);
                yield break;
            }

            SceneRouter.Load(titleSceneName);
        }

        private IEnumerator ForceEnglishLocaleOnWeb()
        {
            // 何もしない。
            yield break;
        }
    }
}
