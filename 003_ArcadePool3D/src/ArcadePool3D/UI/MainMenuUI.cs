/*
 * Menu buttons record the chosen mode in the shared DataStorage, save it to PlayerPrefs, then load
 * "Scene-1". Exit quits the application.
 */
using UnityEngine;
using ArcadePool3D.ScriptableObjects;
using Minigame.Shell;

namespace ArcadePool3D.UI
{
    public class MainMenuUI : MonoBehaviour
    {
        public DataStorage m_Data;

        void Start()
        {
            
        }

        void Update()
        {
            
        }

        public void BtnExit()
        {
            Application.Quit();
        }

        public void BtnSingle()
        {
            m_Data.m_GameMode = "SinglePlayer";
            m_Data.SaveData();
            SceneRouter.Load("Scene-1");
        }

        public void BtnMulti()
        {
            // MatchContext does not match this string, so this mode produces two local seats.
            m_Data.m_GameMode = "MultiPlayer";
            m_Data.SaveData();
            SceneRouter.Load("Scene-1");
        }
    }
}
