// Stand-in for UnityEngine.AsyncOperation: a background engine job (level load, asset unload) a coroutine can wait on.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool _bIsDone;

		public bool isDone
		{
			get { return _bIsDone; }
		}

		public float progress
		{
			get { return _bIsDone ? 1f : 0f; }
		}
	}
}
