// Stand-in for UnityEngine.Random: random floats in a range (seeded once per run).
namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random s_Random = new System.Random();

		/// <summary>A float in [min, max].</summary>
		public static float Range(float min, float max)
		{
			lock (s_Random)
			{
				return min + (float)s_Random.NextDouble() * (max - min);
			}
		}

		public static float RandomRange(float min, float max)
		{
			return Range(min, max);
		}
	}
}
