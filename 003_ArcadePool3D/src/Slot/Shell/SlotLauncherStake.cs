using System.Collections;
using Minigame.Shell;
using Minigame.Shell.Boundary;
using Mirelix;
using Slot.PointSdk;
using UnityEngine;

namespace Slot.Shell
{
    /// <summary>
    /// Game シーンの掛け金（ミラー計上方式）。
    /// 開始時に Launcher の残高を読み、その全額をエスクローとして引き出してスロットのコインにする。
    /// Launcher が居なければ（残高 -1 / 引き出し失敗）SlotPlayer の初期コインで遊ぶ。
    /// 終了時に結果を PendingResult に渡して Result へ遷移する（払い戻しは ResultPointEarner.SettleEscrow）。
    /// </summary>
    public sealed class SlotLauncherStake : MonoBehaviour
    {
        [SerializeField] private string resultSceneName = "Result";

        /// <summary>セッション開始時のコイン（Launcher モードでは引き出した残高）。</summary>
        public static long StartBalance { get; private set; }

        /// <summary>掛け金を Launcher から引き出したか。</summary>
        public static bool LauncherMode { get; private set; }

        private LauncherSession session;

        public static void Clear()
        {
            StartBalance = 0;
            LauncherMode = false;
        }

        /// <summary>
        /// Spins are blocked until the stake is settled, so no bet is taken from coins about to be replaced.
        /// </summary>
        private IEnumerator Start()
        {
            session = PendingSession.ConsumeOrDefault();
            SlotControls controls = FindFirstObjectByType<SlotControls>();
            if (controls) controls.AddExternalBlocker(gameObject);
            StartBalance = SlotPlayer.Instance.Coins;

            long balance = -1;
            bool read = false;
            gameObject.AddComponent<LauncherBalanceReader>().ReadBalance(b => { balance = b; read = true; });
            while (!read) yield return null;

            if (balance >= 0)
            {
                bool? withdrawn = null;
                gameObject.AddComponent<LauncherEscrow>().Withdraw(balance, ok => withdrawn = ok);
                while (withdrawn == null) yield return null;
                if (withdrawn.Value)
                {
                    LauncherMode = true;
                    StartBalance = balance;
                    SlotPlayer.Instance.SetCoinsCount(balance);
                }
            }
            if (controls) controls.RemoveExternalBlocker(gameObject);
        }

        /// <summary>
        /// セッションを終えて Result へ（終了ボタンから）。
        /// </summary>
        public void Finish()
        {
            long finalCoins = SlotPlayer.Instance.Coins;
            PendingResult.Set(session, new SessionResult((int)(finalCoins - StartBalance), finalCoins, LauncherMode));
            SceneRouter.Load(resultSceneName);
        }
    }
}
