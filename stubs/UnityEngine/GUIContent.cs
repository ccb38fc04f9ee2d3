// Stand-in for UnityEngine.GUIContent: the text (and tooltip) of an IMGUI control.
namespace UnityEngine
{
	public class GUIContent
	{
		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}

		public string text { get; set; }
		public string tooltip { get; set; }
	}
}
