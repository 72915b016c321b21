/*
 * Prepares shared launcher state at startup and routes to the first scene. Awake sets the game
 * identity, registers audio providers that always return true and a feedback provider that reads
 * FeedbackGate.Enabled, resets the pending session and result, captures the profile and marks
 * booting as done. Start then runs a coroutine that waits, reads the launcher session and loads
 * either Game or Title.
 */
using System.Collections;
using Minigame.Shell;
using Minigame.Shell.Audio;
using Minigame.Shell.Boundary;
using UnityEngine;

namespace Billiards.Shell
{
    // 起動シーンのコントローラ。共有ゲートの判定元を結線し、セッション/結果を初期化してから、
    // URL にモード指定とルームコードがあれば Game シーンへ、なければ Title シーンへ遷移する。
    public sealed class BootController : MonoBehaviour
    {
        [Tooltip("起動からシーン遷移までの最低待機時間 (秒)。0 で即遷移。")]
        [SerializeField] private float minSplashSeconds;

        [Tooltip("このゲームの GameIdentity.asset を直接参照 (統合 Resources 同名衝突回避)。")]
        [SerializeField] private GameIdentity gameIdentity;

        [SerializeField] private string titleSceneName = "Title";
        [SerializeField] private string gameSceneName = "Game";

        private void Awake()
        {
            if (gameIdentity != null) GameIdentity.SetActive(gameIdentity);

            AudioGate.SetProviders(() => true, () => true);
            FenmeLia.Shared.Views.FeedbackGate.SetProvider(() => ArcadePool3D.Flow.Feedback.FeedbackGate.Enabled);

            PendingSession.Set(null);
            PendingResult.Clear();
            LauncherProfile.Capture();
            // Marked last, after the resets, so scenes guarded by BootGate only proceed once this
            // state is prepared.
            BootGate.MarkBooted();
        }

        private void Start()
        {
            StartCoroutine(BootRoutine());
        }

        private IEnumerator BootRoutine()
        {
            if (minSplashSeconds > 0f) yield return new WaitForSeconds(minSplashSeconds);

            yield return ForceEnglishLocaleOnWeb();

            LauncherSession session = LauncherBridge.ReadSession();
            string url = Application.absoluteURL ?? "";
            // A URL with a mode query parameter plus a non-empty session room code goes to Game. A
            // null absoluteURL counts as empty and leads to Title.
            if ((url.Contains("?mode=") || url.Contains("&mode=")) && !string.IsNullOrEmpty(session.RoomCode))
            {
                PendingSession.Set(session);
                SceneRouter.Load(gameSceneName);
                yield break;
            }
            SceneRouter.Load(titleSceneName);
        }

        private IEnumerator ForceEnglishLocaleOnWeb()
        {
            yield break;
        }
    }
}
