// Stand-in for UnityEngine.AudioListener: the ears in the scene and the master volume (kept, nothing is heard).
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
		private static float s_Volume = 1f;

		public static float volume
		{
			get { return s_Volume; }
			set { s_Volume = value; }
		}
	}
}
