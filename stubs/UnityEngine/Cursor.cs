// Stand-in for UnityEngine.Cursor: whether the mouse pointer is shown (kept, not drawn).
namespace UnityEngine
{
	public static class Cursor
	{
		private static bool s_bVisible = true;

		public static bool visible
		{
			get { return s_bVisible; }
			set { s_bVisible = value; }
		}
	}
}
