// Stands in for the Unity engine: UnityEngine.Random (a seeded generator; not Unity's exact sequence).
namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = System.Environment.TickCount;
        static System.Random s_Random = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set { s_Seed = value; s_Random = new System.Random(value); }
        }

        // Both ends included.
        public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }

        // The upper end excluded; min when the range is empty.
        public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }

        /// <summary>
        /// Never 1 here, nor max in float Range; Unity includes both ends.
        /// </summary>
        public static float value { get { return (float)s_Random.NextDouble(); } }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), angle = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
            }
        }

        public static Quaternion rotation
        {
            get { return Quaternion.AngleAxis(Range(0f, 360f), onUnitSphere); }
        }
    }
}
