using System;
using UnityEngine;

namespace Mirelix
{
    public class RNG
    {
        private int[] randSymb;
        private RNGType rngType;
        private Action UpdateRNGAction;
        private ReelData[] reelsData;
        private RandomMT randomMT;
        private int rand;

        public RNG(RNGType rngType, ReelData[] reelsData)
        {
            // One symbol index per reel, in the same order as reelsData.
            randSymb = new int[reelsData.Length];
            this.rngType = rngType;
            this.reelsData = reelsData;

            switch (rngType)
            {
                case RNGType.Unity:
                    UpdateRNGAction = UnityRNGUpdate;
                    break;
                case RNGType.MersenneTwister:
                    randomMT = new RandomMT();
                    UpdateRNGAction = MTRNGUpdate;
                    break;
                // Unknown types fall back to UnityEngine.Random, and randomMT stays null.
                default:
                    UpdateRNGAction = UnityRNGUpdate;
                    break;
            }
        }
        
        public void Update()
        {
            UpdateRNGAction.Invoke();
        }

        public int[] GetRandSymbols()
        {
            // Returns the same array that each Update overwrites, so a held reference sees the
            // newest values.
            return randSymb;
        }

        private void UnityRNGUpdate()
        {            
            for (int i = 0; i < randSymb.Length; i++)
            {
                // The integer Range excludes its max, so a reel of length 20 yields indices 0 to
                // 19.
                rand = UnityEngine.Random.Range(0, reelsData[i].Length);
                randSymb[i] = rand;
            }
        }

        private void MTRNGUpdate()
        {          
            for (int i = 0; i < randSymb.Length; i++)
            {
                rand = randomMT.RandomRange(0, reelsData[i].Length - 1);
                randSymb[i] = rand;
            }
        }
    }

#if MIRELIX_RNG_OWN_ENUM // Mirelix.RNGType is declared in TalnoTec/Enums.cs
    public enum RNGType { Unity, MersenneTwister }
#endif
}
