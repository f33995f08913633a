// Stand-in for NPack.MersenneTwister (not to be had): a Mersenne Twister (MT19937) as a System.Random.
using System;

namespace NPack
{
    public class MersenneTwister : Random
    {
        private const int N = 624, M = 397;
        private readonly uint[] mt = new uint[N];
        private int index = N;

        public MersenneTwister() : this((uint)Environment.TickCount) { }

        public MersenneTwister(uint seed)
        {
            mt[0] = seed;
            for (int i = 1; i < N; i++)
                mt[i] = (uint)(1812433253 * (mt[i - 1] ^ (mt[i - 1] >> 30)) + i);
        }

        private uint NextUInt()
        {
            if (index >= N)
            {
                for (int i = 0; i < N; i++)
                {
                    uint y = (mt[i] & 0x80000000u) | (mt[(i + 1) % N] & 0x7fffffffu);
                    mt[i] = mt[(i + M) % N] ^ (y >> 1) ^ ((y & 1) != 0 ? 0x9908b0dfu : 0u);
                }
                index = 0;
            }
            uint x = mt[index++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680u;
            x ^= (x << 15) & 0xefc60000u;
            x ^= x >> 18;
            return x;
        }

        protected override double Sample() { return NextUInt() * (1.0 / 4294967296.0); }

        public override double NextDouble() { return Sample(); }

        /// <summary>
        /// This Next() can return Int32.MaxValue itself, since NextUInt() &gt;&gt; 1 reaches
        /// 0x7fffffff, while System.Random.Next() stays below Int32.MaxValue.
        /// </summary>
        public override int Next() { return (int)(NextUInt() >> 1); }

        public override int Next(int maxValue)
        {
            if (maxValue < 0) throw new ArgumentOutOfRangeException("maxValue");
            return (int)(Sample() * maxValue);
        }

        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException("minValue");
            return minValue + (int)(Sample() * ((long)maxValue - minValue));
        }
    }
}
