// Stand-in for UnityEngine.GUISkin: the set of IMGUI styles.
namespace UnityEngine
{
	public class GUISkin : Object
	{
		private readonly GUIStyle m_Label = new GUIStyle();

		public GUIStyle label
		{
			get { return m_Label; }
		}
	}
}
