// Stand-in for UnityEngine.GUIStyle: how an IMGUI control looks (kept, not drawn).
namespace UnityEngine
{
	public class GUIStyle
	{
		public int fontSize { get; set; }
	}
}
