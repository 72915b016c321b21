using System;
using UnityEngine;

namespace TalnoTec
{
    /// <summary>
    /// Opens the fortune wheel mini game from its prefab and passes its results on.
    /// </summary>
    public class FortuneWheelInstantiator : MonoBehaviour
    {
        [SerializeField] private FortuneWheel wheelPrefab;
        [SerializeField] private Transform parent;

        /// <summary>
        /// The open wheel; null once it has closed.
        /// </summary>
        public FortuneWheel MiniGame { get; private set; }

        public event Action<int, bool> SpinResultEvent;

        /// <summary>
        /// Opens a wheel unless one is open; autoStart spins it at once.
        /// </summary>
        public void Create(bool autoStart)
        {
            if (MiniGame || !wheelPrefab) return;
            MiniGame = Instantiate(wheelPrefab, parent ? parent : transform);
            MiniGame.SpinResultEvent += (coins, isBigWin) => SpinResultEvent?.Invoke(coins, isBigWin);
            if (autoStart) MiniGame.Spin();
        }
    }
}
