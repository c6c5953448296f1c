// Stand-in for Unity's Random (the engine is not available here).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static float value { get { return (float)rng.NextDouble(); } }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = rng.NextDouble() * 2.0 * System.Math.PI, r = System.Math.Sqrt(rng.NextDouble());
                return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
            }
        }

        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        public static float Range(float min, float max)
        {
            // Never returns max, since NextDouble stays below 1, whereas Unity's float Range
            // includes max.
            return min + (float)rng.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            return max > min ? rng.Next(min, max) : min;
        }
    }
}
