/*
 * Base class for fsm states. It holds the hooks an fsm calls on entry, on exit and on each update,
 * and the helpers states use to talk to the manager. Setting an update handler adds the parent fsm
 * to the manager's matching update list when the handler changes from null to non-null, and
 * removes it on the reverse change; message handlers are registered per message type against the
 * parent fsm. _SetParent must run before _DoEnterState and the helpers, since each of them relies
 * on _parentFsm. A static context string names the running callback so that HandleFsmException can
 * report where an error occurred.
 */
using System;
using System.Reflection;
using UnityEngine;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;

namespace BelviMex
{
    /**
     * LgFsmStateBase
     * <p>EnterState is invoked when the state is entered and ExitState when it is left,
     *	so it can handle any cleanup. To transition to a new state call SwapState().
     *	States can register update handlers and message handlers while they are current.
     * @see LgFsm
     */
	public class LgFsmStateBase : LgBaseClass
	{
        public delegate void UpdateHandler();

		protected LgFsm _parentFsm;
		
		private UpdateHandler _FrameUpdateHandler;
		private UpdateHandler _HighFrequencyUpdateHandler;
		private UpdateHandler _UnityGuiUpdateHandler;
		
		/// <summary>
		/// Seconds left before the frame handler may run. _DoFrameUpdateHandler counts it down by
		/// Time.deltaTime, and it is reset to zero on entry.
		/// </summary>
		internal float _frameUpdateDelay;
		
		/// <summary>
		/// Time.time at entry or at the last run of the frame handler.
		/// </summary>
		private float _lastFrameUpdate;
		
		private string _FrameUpdateContextString;
		/// <summary>
		/// Static, so one value is shared by all states. It is set before a callback and cleared
		/// only after the callback returns normally, so after an exception it still names the
		/// failing callback.
		/// </summary>
		private static string _StateContext;

		public LgFsmStateBase()
		{
		}
		
		#region Interface
		
		protected virtual void EnterState() {

		}
		
		protected virtual void FrameUpdate() {
		
		}
		
		protected virtual void UnityGuiUpdate() {
		
		}
		
		protected virtual void ExitState() {
			
		}
		
		public virtual void Destroy() {

		}
		
		/// <summary>
		/// The manager is told only when the handler changes between null and non-null, so
		/// replacing one handler with another keeps a single list entry. The other two setters
		/// follow the same rule.
		/// </summary>
		protected void SetFrameUpdateHandler(UpdateHandler uDelegate)
		{
			LgBaseClass.DebugAssert(_parentFsm != null, "Why is parent fsm null?!");
			
			if (uDelegate != null && _FrameUpdateHandler == null)
			{
				LgBaseClass.FsmManagerImplementation._AddUpdateType(_parentFsm, LgFsmManagerImplementation.FsmUpdateType.DoFrameUpdate);
			}
			else if (uDelegate == null && _FrameUpdateHandler != null)
			{
				LgBaseClass.FsmManagerImplementation._RemoveUpdateType(_parentFsm, LgFsmManagerImplementation.FsmUpdateType.DoFrameUpdate);
			}
			
			_FrameUpdateHandler = uDelegate;
			
			if (_FrameUpdateHandler != null) {
				_FrameUpdateContextString = _FrameUpdateHandler.Method.ToString();
			}
			else {
				_FrameUpdateContextString = string.Empty;
			}
		}
		
		protected void SetHighFrequencyUpdateHandler(UpdateHandler uDelegate)
		{
			LgBaseClass.DebugAssert(_parentFsm != null, "Why is parent fsm null?!");
			
			if (uDelegate != null && _HighFrequencyUpdateHandler == null)
			{
				LgBaseClass.FsmManagerImplementation._AddUpdateType(_parentFsm, LgFsmManagerImplementation.FsmUpdateType.DoHighFrequencyUpdate);
			}
			else if (uDelegate == null && _HighFrequencyUpdateHandler != null)
			{
				LgBaseClass.FsmManagerImplementation._RemoveUpdateType(_parentFsm, LgFsmManagerImplementation.FsmUpdateType.DoHighFrequencyUpdate);
			}
			
			_HighFrequencyUpdateHandler = uDelegate;
		}
		
		protected void SetUnityGuiUpdateHandler(UpdateHandler uDelegate)
		{
			LgBaseClass.DebugAssert(_parentFsm != null, "Why is parent fsm null?!");
			
			if (uDelegate != null && _UnityGuiUpdateHandler == null)
			{
				LgBaseClass.FsmManagerImplementation._AddUpdateType(_parentFsm, LgFsmManagerImplementation.FsmUpdateType.DoUnityGuiUpdate);
			}
			else if (uDelegate == null && _UnityGuiUpdateHandler != null)
			{
				LgBaseClass.FsmManagerImplementation._RemoveUpdateType(_parentFsm, LgFsmManagerImplementation.FsmUpdateType.DoUnityGuiUpdate);
			}
			
			_UnityGuiUpdateHandler = uDelegate;
		}
		
		protected void AddMessageHandler<T>(Action<T> rmDelegate, bool bIgnoreRegistration = false) where T : LgFsmMessage 
		{
			LgBaseClass.DebugAssert(_parentFsm != null, "Null parent fsm - you are probably doing stuff you shouldnt in a state constructor");
			LgBaseClass.FsmManagerImplementation._AddMessageHandler(_parentFsm, rmDelegate, bIgnoreRegistration);
		}
		
		protected void RemoveMessageHandler<T>() where T : LgFsmMessage 
		{
			LgBaseClass.FsmManagerImplementation._RemoveMessageHandler<T>(_parentFsm);
		}
		
		protected bool BroadcastMessage(LgFsmMessage message, bool bInstantDelivery = false)
		{
			return _parentFsm._BroadcastMessage(message, bInstantDelivery);
		}
		
		public bool SendMessage(LgFsmMessage message, int recieverInstanceId, bool bInstantDelivery = false)
		{
			return _parentFsm.SendMessage(message, recieverInstanceId, bInstantDelivery);
		}
		
		protected void SwapState(LgFsmStateBase nextState)
		{
			LgBaseClass.DebugAssert(_parentFsm != null
				&& (_parentFsm._CurrentState == null || _parentFsm._CurrentState == this), 
			                     "You are trying to SwapState for an fsm and this is not its current state: " +
			                     	this.ToString());
			_parentFsm._SwapState(nextState);
		}
		
		protected void SwapState<T>() where T : LgFsmStateBase, new()
		{
			SwapState(new T());
		}
		
		/// <summary>
		/// Holds the frame update handler back by one frame's time (the last frame's length).
		/// </summary>
		protected void DelayFrameUpdate()
		{
			DelayFrameUpdate(Time.deltaTime);
		}
		
		/// <summary>
		/// Overwrites any remaining delay rather than adding to it.
		/// </summary>
		protected void DelayFrameUpdate(float seconds)
		{
			_frameUpdateDelay = seconds;
		}
		
		protected void DelayFrameUpdate(double seconds)
		{
			DelayFrameUpdate((float)seconds);
		}
		
		/// <summary>
		/// Seconds since the frame handler last ran, or since the state was entered if it hasn't
		/// run yet.
		/// </summary>
		protected float GetFrameUpdateDeltaTime()
		{
			return Time.time - _lastFrameUpdate;
		}
		
		protected bool IsExiting()
		{
			return _parentFsm.IsExitingState();
		}
		
		/// <summary>
		/// Builds a GameObject callback that queues the message to this state's own fsm, but only
		/// while this exact state instance is still current; otherwise it just logs a warning.
		/// </summary>
		protected static Action<GameObject> CreateMessageEvent(LgFsmStateBase state, LgFsmMessage message)
		{
			return delegate(GameObject go) {
				LgFsm thisFsm = state._parentFsm;
				
				if (thisFsm.IsCurrentStateInstance(state))
				{
					try {
						thisFsm.SendMessage(message, thisFsm.InstanceId, false);
					} catch(Exception e) {
						HandleFatalException(e);
					}
				}
				else
				{
					//This message often occurs when you have a delegate that is called, but you
					//did not remove it when you transitioned off the page.
					LogWarning("Callback fired after we left the state. You probably forgot to remove us from the event list.");
				}
			};
		}
		#endregion
		
		
		
		
			
		/// <summary>
		/// Calling it with no arguments clears the context.
		/// </summary>
		private void _SetStateContext(string context = "", bool bOutput = false)
		{
			if (_parentFsm._IsDebugEnabled)
			{
				if (bOutput) {
					LgBaseClass.Log("-------------------------------------------------------------------------" + context);
				}
			}
				
			_StateContext = context;
		}
		
		internal static string _GetStateContext()
		{
			return _StateContext;
		}
		
		internal void _SetParent(LgFsm parent)
		{
			this._parentFsm = parent;
		}
		
		/// <summary>
		/// A delegate to a virtual method binds to the most derived override, so the DeclaringType
		/// check registers FrameUpdate or UnityGuiUpdate only when a subclass overrides it.
		/// Handlers and the timer are set before EnterState, which may replace them.
		/// </summary>
		internal void _DoEnterState()
		{
			_SetStateContext(this.ToString() + ".EnterState", true);
			
			_frameUpdateDelay = 0;
			
			UpdateHandler fhandle = FrameUpdate;
			if (fhandle.Method.DeclaringType != typeof(LgFsmStateBase)) {
				SetFrameUpdateHandler(FrameUpdate);
			}
				
			UpdateHandler uhandle = UnityGuiUpdate;
			if (uhandle.Method.DeclaringType != typeof(LgFsmStateBase)) {
				SetUnityGuiUpdateHandler(UnityGuiUpdate);
			}
			
			_lastFrameUpdate = Time.time;
			
			EnterState();
			
			_SetStateContext();
		}

		/// <summary>
		/// For example, a delay of 0.5 with frames of 0.2 seconds leaves 0.3, then 0.1, then -0.1,
		/// so the handler first runs on the third frame and the delay resets to 0.
		/// </summary>
		internal void _DoFrameUpdateHandler()
		{
			if (_frameUpdateDelay > 0) {
				_frameUpdateDelay -= Time.deltaTime;
			}
			
			//Don't run the update handler until delay times out
			//fsm's should not call this function themselves
			if (_frameUpdateDelay <= 0) 
			{
				_frameUpdateDelay = 0;
				if (_FrameUpdateHandler != null) {
					if (!string.IsNullOrEmpty(_FrameUpdateContextString)) {
						_SetStateContext(this.ToString() + "._FrameUpdateHandler(" + this._FrameUpdateContextString + ")");
					}
					_FrameUpdateHandler();
					
					_lastFrameUpdate = Time.time;
					
					_SetStateContext();
				}
			}
		}
		
		internal void _DoHighFrequencyUpdateHandler()
		{
			if (_HighFrequencyUpdateHandler != null) {
				_SetStateContext(this.ToString() + "._HighFrequencyUpdateHandler(" + _HighFrequencyUpdateHandler.Method.ToString() + ")");
				_HighFrequencyUpdateHandler();
				_SetStateContext();
			}
		}
		
		internal void _DoUnityGuiHandler()
		{
			if (_UnityGuiUpdateHandler != null) {
				_SetStateContext(this.ToString() + "._UnityGuiUpdateHandler(" + _UnityGuiUpdateHandler.Method.ToString() + ")");
				_UnityGuiUpdateHandler();
				_SetStateContext();
			}
		}
		
		/// <summary>
		/// ExitState runs first, while handlers and registrations are still in place. Then the
		/// fsm's update lists and message handlers are cleared and the handler fields nulled, so
		/// the next state's setters register again.
		/// </summary>
		internal void _DoExitState() {
			_SetStateContext(this.ToString() + ".ExitState", true);
			
			ExitState();
			LgBaseClass.FsmManagerImplementation._ClearAllUpdates(_parentFsm);
			_FrameUpdateHandler = null;
			_HighFrequencyUpdateHandler = null;
			_UnityGuiUpdateHandler = null;
			_SetStateContext();
		}

		/// <summary>
		/// MethodInfo.Invoke wraps a thrown exception in TargetInvocationException. The inner
		/// exception is rethrown so callers see the handler's own exception, and the context stays
		/// set for the report.
		/// </summary>
		internal void _DynamicInvoke(MethodInfo callback, params object[] args)
		{
			_SetStateContext(this.ToString() + "." + callback.ToString(), true);
			try {
				callback.Invoke ( this, args );
			}
			catch(Exception e) {
				if (e.InnerException != null) {
					throw e.InnerException;
				} else {
					throw e;
				}
			}
			_SetStateContext();
		}
	}
}
