// Stand-in for Unity's UnityEngine.Random (engine stand-in): Range (int: max exclusive, float: max inclusive) and value,
// drawn from a System.Random; setting seed restarts the sequence.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static int seed
        {
            set { generator = new System.Random(value); }
        }

        public static float value => (float)(generator.Next(0, 16777217) / 16777216.0);

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }
    }
}
