using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace TalnoTec
{
    /// <summary>
    /// Fortune wheel mini game: a spin runs for spinTime seconds and stops on a random sector,
    /// whose coins SpinResultEvent reports (true when it is the biggest sector).
    /// </summary>
    public class FortuneWheel : MonoBehaviour
    {
        [SerializeField] private int[] sectors = { 10, 20, 50, 100, 20, 200, 10, 500 };
        [SerializeField] private float spinTime = 3f;

        public event Action<int, bool> SpinResultEvent;

        private bool closeBlocked;
        private bool spinning;

        /// <summary>
        /// A wheel whose close is blocked closes itself after its spin.
        /// </summary>
        public void SetBlocked(bool spinBlocked, bool closeBlocked)
        {
            this.closeBlocked = closeBlocked;
        }

        internal void Spin()
        {
            if (!spinning) StartCoroutine(SpinRoutine());
        }

        private IEnumerator SpinRoutine()
        {
            spinning = true;
            int sector = UnityEngine.Random.Range(0, sectors.Length);
            yield return new WaitForSeconds(spinTime);
            spinning = false;
            SpinResultEvent?.Invoke(sectors[sector], sectors[sector] == sectors.Max());
            if (closeBlocked) Destroy(gameObject, 1f);
        }
    }
}
