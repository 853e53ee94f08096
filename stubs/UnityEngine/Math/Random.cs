// Stand-in for UnityEngine.Random: a pseudo random generator (System.Random underneath).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// Ranges over [0, 1) and never returns 1, unlike Unity's value, which can return 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);

        public static Vector3 insideUnitSphere
        {
            get
            {
                var z = Range(-1f, 1f);
                var angle = value * Mathf.PI * 2f;
                var r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z) * Mathf.Pow(value, 1f / 3f);
            }
        }
    }
}
