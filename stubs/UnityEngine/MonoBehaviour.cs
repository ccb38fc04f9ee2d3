// Stand-in for UnityEngine.MonoBehaviour: a scripted behaviour; its Awake/Start/Update... are found by reflection and run by StandInEngine; it owns coroutines and Invokes.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool _bAwoken;
		[NonSerialized] internal bool _bStarted;
		[NonSerialized] private bool _bUseGUILayout = true;

		public MonoBehaviour()
		{
		}

		public bool useGUILayout
		{
			get { return _bUseGUILayout; }
			set { _bUseGUILayout = value; }
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}

		#region Coroutines
		/// <summary>Starts a coroutine: its first step runs now, the rest once per frame (or when what it yields is done).</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StandInEngine._StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = StandInEngine._FindMethod(GetType(), methodName, value != null ? 1 : 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, value != null ? new object[] { value } : null);
			return StandInEngine._StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			StandInEngine._StopCoroutines(this, c => c == routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			StandInEngine._StopCoroutines(this, c => c._Routine == routine);
		}

		public void StopCoroutine(string methodName)
		{
			StandInEngine._StopCoroutines(this, c => c._MethodName == methodName);
		}

		public void StopAllCoroutines()
		{
			StandInEngine._StopCoroutines(this, c => true);
		}
		#endregion

		#region Invoke
		/// <summary>Calls the named method after time seconds.</summary>
		public void Invoke(string methodName, float time)
		{
			StandInEngine._AddInvoke(this, methodName, time, -1f);
		}

		/// <summary>Calls the named method after time seconds, then every repeatRate seconds.</summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			StandInEngine._AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			StandInEngine._CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			StandInEngine._CancelInvokes(this, methodName);
		}

		public bool IsInvoking()
		{
			return StandInEngine._IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return StandInEngine._IsInvoking(this, methodName);
		}
		#endregion
	}
}
