// Stand-in for UnityEngine.SystemLanguage: the device's language (Application.systemLanguage).
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Chinese = 6,
		Dutch = 9,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		Unknown = 42
	}
}
