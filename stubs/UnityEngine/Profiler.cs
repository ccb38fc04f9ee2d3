// Stand-in for UnityEngine.Profiler: memory figures of engine objects.
namespace UnityEngine
{
	public static class Profiler
	{
		/// <summary>Bytes of an uncompressed 32-bit texture of that size (0 for a blank placeholder).</summary>
		public static int GetRuntimeMemorySize(Object o)
		{
			Texture t = o as Texture;
			if ((object)t != null)
			{
				return t.width * t.height * 4;
			}
			return 0;
		}
	}
}
