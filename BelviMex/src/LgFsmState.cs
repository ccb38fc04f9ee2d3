using UnityEngine;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;

namespace BelviMex
{
	/**
	 * A convenience wrapper that allows your LgFsmState to return the parentFsm as a specific type.
	 */
	public class LgFsmState<T> : LgFsmStateBase where T : LgFsm
	{
		public LgFsmState()
		{
		}
		
		/// <summary>
		/// Returns null if the parent fsm is not of type T, as well as when no parent is set.
		/// </summary>
		protected T parentFsm {
			get {
				LgBaseClass.DebugAssert(_parentFsm != null, "You cant reference a parentfsm unless you are currently in this state", 3);
				return _parentFsm as T;
			}
		}
	}
}
