// Stand-in for UnityEngine.Coroutine: a running iterator owned by a MonoBehaviour, stepped once per frame by StandInEngine.
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _Owner;
		internal IEnumerator _Routine;
		internal string _MethodName;
		internal bool _bDone;
		internal bool _bRunning;
		/// <summary>What the routine last yielded (null: next frame).</summary>
		internal object _Wait;
		internal float _WaitUntilTime;
		internal Coroutine _WaitingFor;
		internal int _LastStepFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			_Owner = owner;
			_Routine = routine;
			_MethodName = methodName;
		}
	}
}
