using System.Collections;
using UnityEngine;
using PointSDK;
using Minigame.Shell.Boundary;

namespace Minigame.Shell
{
    /// <summary>
    /// PointSDK の pipe から PlayerName を取得して LauncherProfile に取り込む常駐シンクロ。
    ///
    /// 配置:
    ///   - 同じ GameObject の PointSDKBase、無ければシーン上の最初の PointSDKBase を使う。
    ///
    /// LauncherProfile が未確定の間、pipe 接続を待って RefreshStatus を投げ、応答の playerName を
    /// 取り込む。取り込めなければ 5s ごとに再試行し、確定したら停止する。
    /// </summary>
    public sealed class LauncherProfilePipeSync : MonoBehaviour
    {
        private void Start()
        {
            StartCoroutine(SyncRoutine());
        }

        private IEnumerator SyncRoutine()
        {
            PointSDKBase sdk = GetComponent<PointSDKBase>();
            if (sdk == null)
            {
                sdk = FindFirstObjectByType<PointSDKBase>();
            }
            if (sdk == null) yield break;

            // The loop ends as soon as the profile is active, whether this routine or another
            // caller set it.
            while (!LauncherProfile.IsActive)
            {
                if (sdk == null) yield break;

                // pipe 接続確立まで待つ
                if (!sdk.IsConnected)
                {
                    // Polls every frame until the pipe connects, with no time limit.
                    yield return null;
                    continue;
                }

                // refresh で playerName を取り直す
                bool done = false;
                sdk.RefreshStatus(r =>
                {
                    // A null response still marks the request done, without capturing anything.
                    if (r != null) LauncherProfile.CaptureFromPipe(r.playerName);
                    done = true;
                });

                // There is no time limit on the callback. The wait stops early only if the SDK
                // object is destroyed.
                while (!done && sdk != null)
                {
                    yield return null;
                }

                // If still not active, the routine waits 5 s of real time, unaffected by
                // timeScale, then asks again.
                if (LauncherProfile.IsActive)
                {
                    Debug.Log($"[LauncherProfilePipeSync] pipe から名前 '{LauncherProfile.PlayerName}' を取り込み。");
                    yield break;
                }

                // pipe から取れなかった場合、5s 後に retry
                yield return new WaitForSecondsRealtime(5);
            }
        }
    }
}
