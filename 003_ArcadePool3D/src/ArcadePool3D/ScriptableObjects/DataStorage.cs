/*
 * Keeps the game mode and points in a ScriptableObject and mirrors them to PlayerPrefs under keys
 * named after the fields. LoadData falls back to "SinglePlayer" and 0 when a key is absent.
 */
using UnityEngine;

namespace ArcadePool3D.ScriptableObjects
{
    /// <summary>
    /// ゲーム全体の共有データ。モードやスコアを PlayerPrefs で保存する。
    /// </summary>
    [CreateAssetMenu(fileName = "DataStorage", menuName = "CustomObjects/DataStorage", order = 1)]
    public class DataStorage : ScriptableObject
    {
        public string m_GameMode;
        public int m_Points;

        public void SaveData()
        {
            PlayerPrefs.SetString("m_GameMode", m_GameMode);
            PlayerPrefs.SetInt("m_Points", m_Points);
            PlayerPrefs.Save();
        }

        public void LoadData()
        {
            m_GameMode = PlayerPrefs.GetString("m_GameMode", "SinglePlayer");
            m_Points = PlayerPrefs.GetInt("m_Points", 0);
        }
    
        /// <summary>
        /// Changes only the in-memory value; it reaches PlayerPrefs on the next SaveData.
        /// </summary>
        public void AddPoints(int amount)
        {
            m_Points = m_Points + amount;
        }

        public void ResetSaveData()
        {
            // Restores the default values and saves them.
            m_GameMode = "SinglePlayer";
            m_Points = 0;
            SaveData();
        }
    }
}
