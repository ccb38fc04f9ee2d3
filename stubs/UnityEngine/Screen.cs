// Stand-in for UnityEngine.Screen: a 1280x720 landscape screen at 160 dpi unless SetResolution changes it.
namespace UnityEngine
{
	/// <summary>
	/// Size starts at 1280x720 and SetResolution changes it at once, where Unity waits for the
	/// frame's end; dpi is always 160.
	/// </summary>
	public static class Screen
	{
		private static int s_Width = 1280;
		private static int s_Height = 720;
		private static bool s_bFullScreen;

		public static int width
		{
			get { return s_Width; }
		}

		public static int height
		{
			get { return s_Height; }
		}

		public static float dpi
		{
			get { return 160f; }
		}

		public static ScreenOrientation orientation
		{
			get { return s_Width >= s_Height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait; }
		}

		public static Resolution currentResolution
		{
			get { return new Resolution(s_Width, s_Height); }
		}

		/// <summary>The modes the display offers.</summary>
		public static Resolution[] resolutions
		{
			get { return new Resolution[] { new Resolution(1024, 576), new Resolution(1280, 720), new Resolution(1920, 1080) }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width;
			s_Height = height;
			s_bFullScreen = fullscreen;
		}

		internal static void _Reset()
		{
			s_Width = 1280;
			s_Height = 720;
			s_bFullScreen = false;
		}
	}
}
