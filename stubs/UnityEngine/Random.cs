// Stand-in for the engine's Random: a System.Random the host seeds.
namespace UnityEngine
{
	public static class Random
	{
		static int seedValue;
		static System.Random rng = new System.Random(0);

		/// <summary>
		/// A seed gives other numbers here than in Unity, whose generator is not System.Random.
		/// </summary>
		public static int seed { get { return seedValue; } set { seedValue = value; rng = new System.Random(value); } }

		// In [0, 1], both ends included.
		public static float value { get { return rng.Next(16777217) / 16777216f; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (p.sqrMagnitude <= 1) return p;
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					float s = p.sqrMagnitude;
					if (s <= 1 && s > 1e-6f) return p / Mathf.Sqrt(s);
				}
			}
		}
	}
}
