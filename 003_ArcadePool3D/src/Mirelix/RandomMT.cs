using System;

namespace Mirelix
{
    /// <summary>
    /// Mersenne Twister (MT19937) random number generator, the RNGType.MersenneTwister source of RNG.
    /// </summary>
    public class RandomMT
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MatrixA = 0x9908b0dfU;
        private const uint UpperMask = 0x80000000U;
        private const uint LowerMask = 0x7fffffffU;

        private readonly uint[] mt = new uint[N];
        private int mti;

        /// <summary>
        /// Seeds from the clock, so every run draws a different sequence.
        /// </summary>
        public RandomMT() : this((uint)DateTime.Now.Ticks)
        {
        }

        public RandomMT(uint seed)
        {
            mt[0] = seed;
            for (mti = 1; mti < N; mti++)
            {
                mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
            }
        }

        /// <summary>
        /// Next 32-bit value of the sequence; the whole state is regenerated every 624 draws.
        /// </summary>
        public uint NextUInt()
        {
            uint y;
            if (mti >= N)
            {
                int kk;
                for (kk = 0; kk < N - M; kk++)
                {
                    y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
                    mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
                }
                for (; kk < N - 1; kk++)
                {
                    y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
                    mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
                }
                y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
                mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
                mti = 0;
            }

            y = mt[mti++];
            y ^= y >> 11;
            y ^= (y << 7) & 0x9d2c5680U;
            y ^= (y << 15) & 0xefc60000U;
            y ^= y >> 18;
            return y;
        }

        /// <summary>
        /// Both bounds are included, so RandomRange(0, 19) yields 0 to 19.
        /// </summary>
        public int RandomRange(int min, int max)
        {
            // Scaling instead of a modulo keeps every value of the range equally likely.
            return min + (int)(NextUInt() * ((double)max - min + 1) / 4294967296.0);
        }
    }
}
