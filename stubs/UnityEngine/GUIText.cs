// Stand-in for UnityEngine.GUIText: a screen text label (kept, not drawn).
namespace UnityEngine
{
	public class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}
}
