// Stand-in for the Unity engine (stubs/UnityEngine): seeded random numbers (own xorshift128 generator).
namespace UnityEngine
{
    public static class Random
    {
        private const int DefaultSeed = 12345;

        private static uint s0;
        private static uint s1;
        private static uint s2;
        private static uint s3;

        static Random()
        {
            ResetState();
        }

        // Draws after this call repeat for the same seed.
        public static void InitState(int seed)
        {
            ulong mix = (ulong)(uint)seed;
            s0 = NextSeedWord(ref mix);
            s1 = NextSeedWord(ref mix);
            s2 = NextSeedWord(ref mix);
            s3 = NextSeedWord(ref mix);
            if ((s0 | s1 | s2 | s3) == 0u)
            {
                s0 = 1u;
            }
        }

        internal static void ResetState()
        {
            InitState(DefaultSeed);
        }

        // Spreads the seed over the state words (a splitmix64 step).
        private static uint NextSeedWord(ref ulong mix)
        {
            mix += 0x9E3779B97F4A7C15UL;
            ulong v = mix;
            v = (v ^ (v >> 30)) * 0xBF58476D1CE4E5B9UL;
            v = (v ^ (v >> 27)) * 0x94D049BB133111EBUL;
            v ^= v >> 31;
            return (uint)(v >> 32);
        }

        private static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // Between 0 and 1, both included.
        public static float value
        {
            get { return (float)(NextUInt() / (double)uint.MaxValue); }
        }

        // Between min and max, both included.
        public static float Range(float min, float max)
        {
            return (float)(min + (max - (double)min) * (NextUInt() / (double)uint.MaxValue));
        }

        // From min up to but excluding max; min when they are equal; in (max, min] when max < min.
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (max > min)
            {
                long span = (long)max - min;
                return (int)(min + (long)(NextUInt() % (ulong)span));
            }
            long back = (long)min - max;
            return (int)(min - (long)(NextUInt() % (ulong)back));
        }

        // A uniformly distributed point inside the unit sphere (rejection sampling).
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
