using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mirelix
{
    /// <summary>
    /// One reel. symbOrder is its strip of icon ids; RayCasters are its visible rows, top first. The reel
    /// position is the strip index shown in the bottom row, and each higher row shows the next stop of the
    /// strip, so with 3 rows and position 19 of 20 the rows show stops 1, 0 and 19.
    /// </summary>
    public class SlotGroupBehavior : MonoBehaviour
    {
        public List<int> symbOrder = new List<int>();
        [SerializeField] private RayCaster[] rayCasters;

        public RayCaster[] RayCasters => rayCasters;
        public int CurrOrderPosition { get; private set; }

        private SlotSymbol[] symbols;
        private SlotIcon[] icons;

        /// <summary>
        /// Puts one symbol cell under each raycaster and shows the current position.
        /// </summary>
        internal void Init(SlotIcon[] icons)
        {
            this.icons = icons;
            symbols = new SlotSymbol[rayCasters.Length];
            for (int r = 0; r < rayCasters.Length; r++)
            {
                GameObject go = new GameObject("Symbol_" + r);
                go.transform.SetParent(rayCasters[r].transform, false);
                go.AddComponent<SpriteRenderer>();
                symbols[r] = go.AddComponent<SlotSymbol>();
                rayCasters[r].Symbol = symbols[r];
            }
            Show(CurrOrderPosition);
        }

        /// <summary>
        /// Runs the strip one stop per frame for at least minTime (or until stopNow), then stops on target.
        /// </summary>
        internal IEnumerator SpinTo(int target, float minTime, Func<bool> stopNow)
        {
            float t = 0f;
            while (t < minTime && !stopNow())
            {
                Show(CurrOrderPosition + 1);
                t += Time.deltaTime;
                yield return null;
            }
            Show(target);
        }

        /// <summary>
        /// Moves the strip by step stops: +1 moves the symbols one row down.
        /// </summary>
        internal void Nudge(int step)
        {
            Show(CurrOrderPosition + step);
        }

        private void Show(int pos)
        {
            int len = symbOrder.Count;
            CurrOrderPosition = (pos % len + len) % len;
            int rows = rayCasters.Length;
            for (int r = 0; r < rows; r++)
            {
                int id = symbOrder[(CurrOrderPosition + rows - 1 - r) % len];
                symbols[r].SetIcon(id, icons[id].iconSprite);
            }
        }
    }
}
