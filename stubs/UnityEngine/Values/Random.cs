// Stand-in for Unity's Random: seeded (0) so that runs repeat.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);

		internal static void Reset() { rng = new System.Random(0); }

		// max is exclusive; if max < min the result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min < max) return rng.Next(min, max);
			if (min == max) return min;
			return min - rng.Next(0, min - max);
		}

		// Both ends inclusive.
		public static float Range(float min, float max)
		{
			float t = (float)(rng.Next() / (double)(int.MaxValue - 1));
			return min + (max - min) * t;
		}
	}
}
