/*
 * Lose-screen button handlers. Restart reloads the active scene by name and Exit loads
 * "Scene_MainMenu", both through SceneRouter. Start and Update are empty.
 */
using UnityEngine;
using Minigame.Shell;
using UnityEngine.SceneManagement;

namespace ArcadePool3D.UI
{
    public class LoseUI : MonoBehaviour
    {
        void Start()
        {
            
        }

        void Update()
        {
            
        }

        public void BtnRestart()
        {
            // 「Restart」= 現在のシーンを作り直す。Hub (Scene_MainMenu) へ戻るのは BtnExit。
            SceneRouter.Load(SceneManager.GetActiveScene().name);
        }

        public void BtnExit()
        {
            SceneRouter.Load("Scene_MainMenu");
        }
    }
}
