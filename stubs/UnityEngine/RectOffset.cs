// Stand-in for UnityEngine.RectOffset: left/right/top/bottom insets (a GUITexture border).
namespace UnityEngine
{
	public class RectOffset
	{
		public RectOffset()
		{
		}

		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}
}
