// Stand-in for UnityEngine.WaitForSeconds: a coroutine resumes once that many scaled seconds have passed.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _Seconds;

		public WaitForSeconds(float seconds)
		{
			_Seconds = seconds;
		}
	}
}
