// Stand-in for the Unity engine: Random (seedable, on System.Random).
namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed = System.Environment.TickCount;
		static System.Random s_Rng = new System.Random(s_Seed);

		// Setting the seed restarts the sequence, so runs with the same seed repeat.
		public static int seed
		{
			get => s_Seed;
			set { s_Seed = value; s_Rng = new System.Random(value); }
		}

		// 0..1, both ends included.
		public static float value => s_Rng.Next(0, 16777217) / 16777216f;

		// Both ends included.
		public static float Range(float min, float max) => min + (max - min) * value;

		// min included, max excluded (min when they are equal; (max, min] when max < min).
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(s_Rng.NextDouble() * ((long)max - min)));
			return (int)(min - (long)(s_Rng.NextDouble() * ((long)min - max)));
		}
	}
}
