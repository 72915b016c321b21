/*
 * Turns a bare scene name into a path beside the active scene and loads it, either directly or
 * through a registered transition hook. Load resolves the path first. If TransitionProvider is
 * set, Load hands it the path plus a callback that does the actual load, so the hook decides when
 * loading happens.
 */
using System;
using UnityEngine.SceneManagement;

namespace Minigame.Shell
{
    /// <summary>
    /// 名前ベースの遷移台帳。呼出側は SceneRouter.Load("Title") のように書き、パス解決
    /// （現シーンと同じフォルダ配下の "<name>.unity"）はここで行う。
    /// TransitionProvider を設定するとその遷移経由になる（未設定なら直遷移）。
    /// </summary>
    public static class SceneRouter
    {
        /// <summary>遷移の実行者（path と、ロード本体を握った依頼アクション）。null なら直遷移。</summary>
        public static Action<string, Action>? TransitionProvider;

        public static void Load(string sceneName)
        {
            string path = ResolvePath(sceneName);
            // The delegate is copied into a local so the null check and the call use the same one.
            Action<string, Action>? t = TransitionProvider;
            if (t != null)
            {
                t(path, () => SceneManager.LoadScene(path));
                return;
            }
            SceneManager.LoadScene(path);
        }

        /// <summary>名前を現シーンのフォルダ配下の .unity パスへ解決する。既にパスが
        /// 与えられているか、現シーンのフォルダが分からなければそのまま返す。</summary>
        public static string ResolvePath(string sceneName)
        {
            // Example: with active scene 'Assets/Games/A/Main.unity', the name 'Title' gives
            // 'Assets/Games/A/Title.unity'. A name containing '/' is treated as a path and
            // returned unchanged.
            if (string.IsNullOrEmpty(sceneName) || sceneName.Contains("/")) return sceneName;
            string cur = SceneManager.GetActiveScene().path;
            if (!string.IsNullOrEmpty(cur))
            {
                int idx = cur.LastIndexOf('/');
                // An active path with no slash, or only a leading one, leaves the name unresolved.
                if (idx > 0) return cur.Substring(0, idx) + "/" + sceneName + ".unity";
            }
            return sceneName;
        }
    }
}
