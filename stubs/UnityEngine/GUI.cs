// Stand-in for UnityEngine.GUI: immediate-mode controls that draw nothing; a Button reports a click once when StandInEngine.QueueClick named its label.
namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		private static GUISkin s_Skin;
		private static Color s_ContentColor = Color.white;

		/// <summary>Called before each OnGUI pass.</summary>
		internal static void _BeginPass()
		{
		}

		internal static void _Reset()
		{
			s_Skin = null;
			s_ContentColor = Color.white;
		}

		public static GUISkin skin
		{
			get
			{
				if ((object)s_Skin == null || s_Skin._bDestroyed)
				{
					s_Skin = new GUISkin();
				}
				return s_Skin;
			}
		}

		public static Color contentColor
		{
			get { return s_ContentColor; }
			set { s_ContentColor = value; }
		}

		public static void Label(Rect position, string text)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return StandInEngine._GuiButton(text);
		}

		/// <summary>Returns the text unchanged: there is no keyboard focus to type into.</summary>
		public static string TextField(Rect position, string text)
		{
			return text;
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}
	}
}
