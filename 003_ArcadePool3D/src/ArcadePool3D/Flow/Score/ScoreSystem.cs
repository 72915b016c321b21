/*
 * Applies the win/lose point rule to DataStorage and saves right away. Award ignores null storage,
 * and Points reports 0 for it.
 */
using ArcadePool3D.ScriptableObjects;
using UnityEngine;

namespace ArcadePool3D.Flow.Score
{
    /// <summary>
    /// Win/Lose の加算ルールを集約する。
    /// </summary>
    public static class ScoreSystem
    {
        public const int WinPoints = 100;
        /// <summary>
        /// A loss adds nothing, but Award still saves.
        /// </summary>
        public const int LosePoints = 0;

        public static void Award(DataStorage data, bool localWon)
        {
            if (data == null)
                return;

            data.AddPoints(localWon ? WinPoints : LosePoints);
            data.SaveData();
        }

        /// <summary>リザルト画面などでの読み取り用。</summary>
        public static int Points(DataStorage data)
        {
            return data != null ? data.m_Points : 0;
        }
    }
}
