// Stand-in for Unity's Random, written for this project: seeded pseudo-random numbers over System.Random.
namespace UnityEngine
{
    /// <summary>The engine's shared random number generator.</summary>
    public static class Random
    {
        private static int currentSeed = System.Environment.TickCount;

        private static System.Random generator = new System.Random(currentSeed);

        /// <summary>Setting the seed restarts the sequence, so the same seed gives the same numbers.</summary>
        public static int seed
        {
            get { return currentSeed; }
            set
            {
                currentSeed = value;
                generator = new System.Random(value);
            }
        }

        /// <summary>An int from min (inclusive) to max (exclusive); min when max is not above it.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min)
                return min;
            return (int)(min + (long)(generator.NextDouble() * ((long)max - min)));
        }

        /// <summary>A float from min to max, both inclusive.</summary>
        public static float Range(float min, float max)
        {
            double t = generator.Next() / (double)(int.MaxValue - 1);
            return (float)(min + (max - (double)min) * t);
        }
    }
}
