// Stand-in for UnityEngine.GUIUtility: IMGUI helpers (the clipboard).
namespace UnityEngine
{
	public static class GUIUtility
	{
		private static string s_CopyBuffer = "";

		public static string systemCopyBuffer
		{
			get { return s_CopyBuffer; }
			set { s_CopyBuffer = value ?? ""; }
		}
	}
}
