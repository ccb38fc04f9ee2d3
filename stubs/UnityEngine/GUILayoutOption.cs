// Stand-in for UnityEngine.GUILayoutOption: a size hint for a GUILayout control (kept, not used for layout).
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal readonly string _Kind;
		internal readonly object _Value;

		internal GUILayoutOption(string kind, object value)
		{
			_Kind = kind;
			_Value = value;
		}
	}
}
