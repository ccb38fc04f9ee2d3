/*
 * Runs each LgFsm's per-frame work and routes typed messages between fsms. States put an fsm into
 * the frame, fixed-step or GUI update list, and DoUpdate, DoFixedUpdate and DoOnUnityGui walk
 * those lists. DoLateUpdate walks every active fsm and then flushes queued messages. Handlers are
 * stored per message type and per fsm as pooled MessageReceiver records, and a message reaches the
 * handlers registered for its own type or any base type, either at once or after the next late
 * update. An exception from an fsm goes through HandleFsmException, which strips that fsm's
 * updates and handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;

namespace BelviMex
{
	internal class LgFsmManagerImplementation : ILgFsmManager
	{
		#region MemberVariables
		/// <summary>
		/// Every live fsm. Late updates, logging and the leak snapshot walk this list, and
		/// DestroyAllFsms empties it.
		/// </summary>
		internal List<LgFsm>    _ActiveList;
		
#region _UpdateLists
		/// <summary>
		/// Selects one of the update lists. DoLateUpdate has no list of its own, because late
		/// updates go to every active fsm.
		/// </summary>
		internal enum FsmUpdateType {
			DoFrameUpdate,
			DoHighFrequencyUpdate,
			DoLateUpdate,
			DoUnityGuiUpdate,
		}
		
		private LgFastList<LgFsm> _FrameUpdateList;
		private LgFastList<LgFsm> _HfqUpdateList;
		private LgFastList<LgFsm> _UnityGuiUpdateList;
#endregion
		
#region _Messages
		/// <summary>
		/// The only handled phase: queued messages are flushed once per frame, after the late
		/// updates.
		/// </summary>
		private enum MessagePhase {
			AfterLateUpdate
		}
		
		/// <summary>
		/// Messages waiting for the end of the next DoLateUpdate, kept in arrival order.
		/// </summary>
		private Queue<LgFsmMessage> _NewMessageQueue;
		
		private LgObjectPool<MessageReceiver> _MessageReceiverPool;
		
		/// <summary>
		/// One registration: the fsm, the state type it was in when it registered, and the handler
		/// method, which is later invoked by reflection on the fsm's current state.
		/// </summary>
		private class MessageReceiver : LgObject
		{
			public LgFsm fsm;
			public Type registeredStateType;
			public System.Reflection.MethodInfo callback;
			
			public MessageReceiver()
			{
			}
			
			/// <summary>
			/// Callers must be in a non-null state, because the state type recorded here is checked
			/// again at delivery and at removal.
			/// </summary>
			public void Init(LgFsm fsm, System.Reflection.MethodInfo callback)
			{
				this.fsm = fsm;
				LgBaseClass.DebugAssert(!fsm.IsNullState(),"You can only register for fsm messages from an active current state.");
				this.registeredStateType = fsm._CurrentState.GetType();
				this.callback = callback;
			}
		}
		
		/// <summary>
		/// Maps message type to a table of fsm to receiver, so each fsm has at most one handler per
		/// message type.
		/// </summary>
		private Dictionary<Type, Dictionary<LgFsm, MessageReceiver>> _MessageReceivers;
#endregion
		
		private int[] _IdStaticArray;
		
		/// <summary>
		/// Once StopAllUpdates sets this, the update loops and message delivery stop at their next
		/// check. Nothing here clears it.
		/// </summary>
		private bool _HaltUpdates;
		
		/// <summary>
		/// Reusable key buffers for _DeliverMessageToFsms. They are null while a delivery is using
		/// them.
		/// </summary>
		internal LgFsm[] _Keys;
		internal Type[] _TypeKeys;
		
		#endregion

		#region Constructors
		internal LgFsmManagerImplementation()
		{
			_ActiveList = new List<LgFsm>();
			_FrameUpdateList = new LgFastList<LgFsm>(200);
			_HfqUpdateList = new LgFastList<LgFsm>(200);
			_UnityGuiUpdateList = new LgFastList<LgFsm>(200);
			_NewMessageQueue = new Queue<LgFsmMessage>();
			_MessageReceiverPool = new LgObjectPool<MessageReceiver>(50, 200);
			_MessageReceivers = new Dictionary<Type, Dictionary<LgFsm, MessageReceiver>>();
			
			_Keys = new LgFsm[128];
			_TypeKeys = new Type[128];
		}
		#endregion

		/// <summary>
		/// Walks from the end so that any removals Destroy makes from _ActiveList leave the indices
		/// still to visit in place. An exception from one fsm is logged, and the remaining fsms are
		/// still destroyed.
		/// </summary>
		internal void DestroyAllFsms() {
			
			for(int i = _ActiveList.Count-1; i >= 0; i--) {
				try 
				{
					if (_ActiveList[i] != null && !_ActiveList[i].WasDestroyed())
					{
						LgFsm fsm = _ActiveList[i];
						string strName = fsm.GetName();
						fsm.Destroy();
						LgBaseClass.DebugAssert(fsm.WasDestroyed(), "Destroy chain broken for: " + strName);
					}
				}
				catch(Exception e)
				{
					LgBaseClass.LogException(e, "Destorying fsm: ");
				}
			}
			
			_ActiveList.Clear();
		}

		#region LgFsmManager_Interface
		/// <summary>
		/// Releases every collection and sets it to null, so the manager can't be used afterwards.
		/// </summary>
		public override void Destroy()
		{
			_ActiveList.Clear();
			_ActiveList = null;
			
			_FrameUpdateList.Clear();
			_FrameUpdateList = null;
			
			_HfqUpdateList.Clear();
			_HfqUpdateList = null;
			
			_UnityGuiUpdateList.Clear();
			_UnityGuiUpdateList = null;
			
			_NewMessageQueue.Clear();
			_NewMessageQueue = null;
			
			_MessageReceiverPool.Destroy();
			_MessageReceiverPool = null;
		
			_MessageReceivers.Clear();
			_MessageReceivers = null;
		}

		/// <summary>
		/// Clears any receiver ids left on the message before delivery. The result comes from
		/// _IsAnyoneListening, so it reports whether a handler is registered for the type, not
		/// whether one ran; with queued delivery, nothing has run yet.
		/// </summary>
		public override bool BroadcastMessage(LgFsmMessage message, bool bInstantDelivery)
		{
			message.ReceiversInstanceIds.Clear();
			
			if(bInstantDelivery)
			{
				_DeliverMessageToFsms(message);
			}
			else
			{
				_AddToNewMessageQueue(message);
			}
			
			return _IsAnyoneListening(message);
		}
		
		/// <summary>
		/// Adds the target id to the message's receivers, and _DeliverMessageToFsm then invokes
		/// handlers only for fsms that IsReceiver accepts.
		/// </summary>
		public override bool SendMessage(LgFsmMessage message, int recieverInstanceId, bool bInstantDelivery)
		{
			message.AddReceiver(recieverInstanceId);
			
			if(bInstantDelivery)
			{
				LgBaseClass.FsmManagerImplementation._DeliverMessageToFsms(message);
			}
			else
			{
				LgBaseClass.FsmManagerImplementation._AddToNewMessageQueue(message);
			}
			
			return LgBaseClass.FsmManagerImplementation._IsAnyoneListening(message);
		}
		
		public override int GetActiveFsmCount()
		{
			return _ActiveList.Count;
		}
		
		public override void LogActiveFsms()
		{
			string strDebug = "FSMs: \n";
			for(int i = 0; i < _ActiveList.Count; i++)
			{
				strDebug += _ActiveList[i].GetName() + ":" + _ActiveList[i].ShortClassName() + "\n";
			}
			LgBaseClass.LogError(strDebug);
		}
		
		#region SnapshotComparision
		private Dictionary<int, string>    _FsmSnapshot;

		/// <summary>
		/// Records every active fsm by InstanceId and replaces any earlier snapshot. A repeated
		/// InstanceId would make Dictionary.Add throw.
		/// </summary>
		public override void TakeFsmSnapshot() {
			_FsmSnapshot = new Dictionary<int, string>();
			for(int i = 0; i < _ActiveList.Count; i++)
			{
				_FsmSnapshot.Add(_ActiveList[i].InstanceId, 
				                 _ActiveList[i].GetName() + ":" + _ActiveList[i].ShortClassName() + "\n");
			}
		}

		/// <summary>
		/// Logs each active fsm whose id is missing from the snapshot, meaning it was created since
		/// TakeFsmSnapshot. Fsms destroyed since then are not reported.
		/// </summary>
		public override void CompareFsmSnapshot() {
			if (_FsmSnapshot == null) {
				LgBaseClass.LogError("No snapshot taken yet.");
				return;
			}
			
			for(int i = 0; i < _ActiveList.Count; i++)
			{
				if (!_FsmSnapshot.ContainsKey(_ActiveList[i].InstanceId))
				{
					LgBaseClass.Log("Leaked FSM: " + 
						_ActiveList[i].GetName() + ":" + _ActiveList[i].ShortClassName());
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Returns null, after a debug assert, when TryNewByType yields nothing, so callers must
		/// handle a null result.
		/// </summary>
		public override LgFsm CreateFsmByType(Type fsmType)
		{
			LgFsm fsm = null;
			
			LgBaseClass.Assert(fsmType != null, "Fsm type not provided!");
	

			fsm = (LgFsm)LgTypes.TryNewByType(fsmType);

			if (fsm == null) {
				LgBaseClass.DebugAssert (false, "Exception thrown attempting to create fsm: " + fsmType.Name + ". Did you povide an emptry new() constructor?");
			}
			
			return fsm;
		}
		
		/// <summary>
		/// Builds an LgContextException whose message names the running state context, falling back
		/// to the fsm name. If e or its inner exception is already a context exception with a stack
		/// frame, debug builds pass it on unchanged, while other builds rewrap it with the new
		/// message but keep the same frame and trace. Before the report, the fsm is removed from
		/// every update list and message table, so a failing fsm stops running.
		/// </summary>
		public override void HandleFsmException(LgFsm thisFsm, Exception e, bool bFatal)
		{
			string strErrorContext = LgFsmStateBase._GetStateContext();
			
			if (string.IsNullOrEmpty(strErrorContext) && thisFsm != null) {
				strErrorContext = thisFsm.GetName();
			}
			
			string ec = e.Message + "\n during [" + strErrorContext + "]";
			LgBaseClass.LgContextException lgEx = e as LgBaseClass.LgContextException;
			
			if (e.InnerException != null && e.InnerException is LgBaseClass.LgContextException) {
				lgEx = e.InnerException as LgBaseClass.LgContextException;
			}
			
			if (lgEx != null && lgEx.Sf != null) {
				if (!LgBaseClass.IsDebug()) {
					lgEx = new LgBaseClass.LgContextException(ec, lgEx.Sf, lgEx.StackTraceString);
				}
			} else {
				lgEx = new LgBaseClass.LgContextException(ec, e);
			}
			
			_ClearAllUpdates(thisFsm);
			
			if (bFatal) {
				LgBaseClass.HandleFatalException(lgEx);
			} else {
				LgBaseClass.LogException(lgEx);
			}
		}
		
		/// <summary>
		/// Debug builds debug every fsm except those whose short class name sits between pipes in
		/// the LgFsmDebugIgnoreList parameter. For example, "|Foo|Bar|" excludes Foo, while a bare
		/// "Foo" with no pipes excludes nothing.
		/// </summary>
		public override bool IsFsmBeingDebugged(LgFsm fsm)
		{
			bool bIsDebug = false;
			
			if (LgBaseClass.IsDebug()) {
				bIsDebug = true;
				string strClassList = Core.GetParams().GetValue<string>("LgFsmDebugIgnoreList", string.Empty);
				if (strClassList.Contains("|" + fsm.GetClassNameShort() + "|")) {
					bIsDebug = false;
				}
			}
			
			return bIsDebug;
		}
		
		public override void SetMessageQueueExpectedSize(int size)
		{
			_MessageReceiverPool.SetMaxCount(size);
		}
		#endregion

		#region Updates	
		internal void StopAllUpdates() {
			_HaltUpdates = true;
		}
	
		public override void DoFixedUpdate() { 
			_DoFixedUpdate();
		}
		
		public override void DoOnUnityGui() {
			_DoOnUnityGui();
		}
		
		public override void DoUpdate() { 
			_DoUpdate();
		}
		
		public override void DoLateUpdate() { 
			_DoLateUpdate();
		}
		#endregion
		
		/// <summary>
		/// Delivered at once rather than queued, so handlers see the pause before this call
		/// returns.
		/// </summary>
		public override void DoOnApplicationPause(bool bPaused)
		{
			_DeliverMessageToFsms(LgFsmMessages.ApplicationMessages.ApplicationPaused.Create(bPaused));
		}
		
		private LgFastList<LgFsm> GetListForUpdate(FsmUpdateType type)
		{
			LgFastList<LgFsm> list = null;
			switch(type)
			{
			case FsmUpdateType.DoFrameUpdate:
				list = _FrameUpdateList;
				break;
			case FsmUpdateType.DoUnityGuiUpdate:
				list = _UnityGuiUpdateList;
				break;
			case FsmUpdateType.DoHighFrequencyUpdate:
				list = _HfqUpdateList;
				break;
			default:
				LgBaseClass.DebugAssert(false, "Implement this update type: " + type);
				break;
			}
			
			return list;
		}
		
		/// <summary>
		/// Adds without a duplicate check. The state-side setters call this only when a handler
		/// changes from null to non-null.
		/// </summary>
		internal void _AddUpdateType(LgFsm thisFsm, FsmUpdateType type)
		{
			LgFastList<LgFsm> list = GetListForUpdate(type);
			
			list.Add(thisFsm);
		}
		
		internal void _RemoveUpdateType(LgFsm thisFsm, FsmUpdateType type)
		{
			LgFastList<LgFsm> list = GetListForUpdate(type);
			
			list.Remove(thisFsm);
		}
		
	#region _Updates
		/// <summary>
		/// BeforeFrameUpdate is delivered instantly, so its handlers run before every frame update
		/// of the same frame.
		/// </summary>
		private void _DoUpdate()
		{
			_DeliverMessageToFsms(LgFsmMessages.ApplicationMessages.BeforeFrameUpdate.Create());
			
			_UpdateList(_FrameUpdateList, FsmUpdateType.DoFrameUpdate);
		}
		
		/// <summary>
		/// Walks all active fsms rather than an update list, then flushes the queued messages. A
		/// throwing fsm is fatal in debug builds and only logged otherwise.
		/// </summary>
		private void _DoLateUpdate()
		{
			for(int i = 0; i < _ActiveList.Count; i++)
			{
				if (_HaltUpdates) break;
				
				LgFsm thisFsm = _ActiveList[i];
				
				try {
					thisFsm._DoLateUpdate();
				} catch(Exception e) {
					HandleFsmException(thisFsm, e, LgBaseClass.IsDebug());		
				}
			}
			
			_DeliverMessages(MessagePhase.AfterLateUpdate);
		}
		
		private void _DeliverMessages(MessagePhase phase)
		{
			if (phase == MessagePhase.AfterLateUpdate)
			{
				// Taking the count first means messages queued by handlers during this flush wait
				// for the next late update, so a handler that re-queues can't loop forever. When
				// halted, the rest stay queued.
				int queuedCount = _NewMessageQueue.Count;
				for(int i = 0; i < queuedCount; i++)
				{
					if (_HaltUpdates) break;
					
					LgFsmMessage message = _NewMessageQueue.Dequeue();
					
					_DeliverMessageToFsms(message);
				}
			}
			else
			{
				LgBaseClass.DebugAssert(false, "Unhandled message phase: " + phase);
			}
		}
		
		private void _DoFixedUpdate()
		{
			_UpdateList(_HfqUpdateList, FsmUpdateType.DoHighFrequencyUpdate);
		}
		
		private void _DoOnUnityGui()
		{
			_UpdateList(_UnityGuiUpdateList, FsmUpdateType.DoUnityGuiUpdate);
		}
		
		/// <summary>
		/// Called on state exit and on exceptions. It removes the fsm from all three update lists
		/// and returns its receivers to the pool.
		/// </summary>
		internal void _ClearAllUpdates(LgFsm fsm)
		{
			_FrameUpdateList.Remove(fsm);
			_HfqUpdateList.Remove(fsm);
			_UnityGuiUpdateList.Remove(fsm);
			
			_ClearMessageHandlersForFsm(fsm);
		}
		
		private void _UpdateList(LgFastList<LgFsm> list, FsmUpdateType uType)
		{
			//Update during list iteration may cause an update list item to be removed, this will
			//not cause elements to be skipped, but it will cause the list to return a null entry.
			var listArray = list.GetValuesArray();
		
			for(int i = 0; i < listArray.Length; i++)
			{
				if (_HaltUpdates) break;
				
				LgFsm thisFsm = listArray[i];
				
				if (thisFsm != null)
				{
					try {
						switch(uType) {
						case FsmUpdateType.DoHighFrequencyUpdate:
							thisFsm._DoHighFrequencyUpdate();
							break;
						case FsmUpdateType.DoUnityGuiUpdate:
							thisFsm._DoUnityGuiUpdate();
							break;
						case FsmUpdateType.DoFrameUpdate:
							thisFsm._DoFrameUpdate();
							break;
						case FsmUpdateType.DoLateUpdate:
							thisFsm._DoLateUpdate();
							break;
						default:
							LgBaseClass.DebugAssert(false, "Handle update type: " + uType);
							break;
						}
					} catch(Exception e) {
						HandleFsmException(thisFsm, e, LgBaseClass.IsDebug());				
					}
				}
			}
		}
	#endregion
		#region State_Message_Interface

		/// <summary>
		/// The handler must be declared on an LgFsmStateBase subclass, because delivery invokes its
		/// method on the fsm's current state. A second registration for the same type and fsm
		/// asserts unless bIgnoreRegistration is set, and in either case it rebinds the existing
		/// receiver instead of adding a new one.
		/// </summary>
		internal void _AddMessageHandler<T>(LgFsm fsm, Action<T> handler, bool bIgnoreRegistration = false) where T : LgFsmMessage 
		{
			LgBaseClass.DebugAssert(handler.Method.DeclaringType.IsSubclassOf(typeof(LgFsmStateBase)), 
				"The message handler delegate \"" + handler.Method.Name + "\" must be a method of an LgFsmState.");
			
			Dictionary<LgFsm, MessageReceiver> receivers = null;
			if (!_MessageReceivers.TryGetValue(typeof(T), out receivers)) {
				receivers = new Dictionary<LgFsm, MessageReceiver>();
				_MessageReceivers.Add(typeof(T), receivers);
			}
			
			//Two ways this could happen are that you try to register twice from the same state, illegal condition
			//or that cleanup procedue to remove the handler was not called before transitioning off the screen.
			if (receivers.ContainsKey(fsm)) {
				LgBaseClass.DebugAssert(bIgnoreRegistration, "You are already registered for this message: " 
				                     +typeof(T).ToString() + " with handler: " + receivers[fsm].callback.ToString());
				receivers[fsm].Init(fsm, handler.Method);
				return;
			}
			
			var thisReceiver = _MessageReceiverPool.UseElement();
			thisReceiver.Init(fsm, handler.Method);
			
			receivers.Add(fsm, thisReceiver);
		}
		
		/// <summary>
		/// An unknown message type returns silently, but a known type with no entry for this fsm
		/// asserts. Removing from a state other than the one that registered also asserts, yet
		/// still removes.
		/// </summary>
		internal void _RemoveMessageHandler<T>(LgFsm fsm) where T : LgFsmMessage 
		{
			Dictionary<LgFsm, MessageReceiver> receivers = null;
			if (_MessageReceivers.TryGetValue(typeof(T), out receivers)) {
				MessageReceiver thisReceiver;
				if (receivers.TryGetValue(fsm, out thisReceiver))
				{
					//Could happen if you try to unregister outside of your proper state
					LgBaseClass.DebugAssert(fsm.IsCurrentState(thisReceiver.registeredStateType), "Trying to remove a message handler when you are no longer in the state you registered from: " 
					                     + thisReceiver.registeredStateType);
					receivers.Remove(fsm);
					_MessageReceiverPool.ReturnElement(thisReceiver);
				}
				else {
					//This implies that you tried to unregister a fsm message without first registering it.
					LgBaseClass.DebugAssert(false, "unable to locate event registered for this fsm: " + fsm.GetName());
					return;
				}
			}
		}
		
		internal void _AddToNewMessageQueue(LgFsmMessage message)
		{
			if (message == null) return;
			
			_NewMessageQueue.Enqueue(message);
		}
		
		/// <summary>
		/// Matches the message against each registered type, base types included, and hands it to
		/// every fsm in each matching table. The buffers are taken out of _TypeKeys and _Keys while
		/// in use, so a nested delivery from a handler allocates fresh ones instead of overwriting
		/// keys this call is still reading. They are stored back at the end and grow by doubling,
		/// for example from 128 to 256 when there are 129 types.
		/// </summary>
		internal void _DeliverMessageToFsms(LgFsmMessage m)
		{
			Type messageType = m.GetType();
			
			//Fsms can be added via the event code we end up calling, so the keys are copied
			//to an existing array before delivery to avoid allocations.
			Type[] typeKeys = _TypeKeys ?? new Type[128];
			LgFsm[] keys = _Keys ?? new LgFsm[128];
			_TypeKeys = null;
			_Keys = null;
			for(int i = 0; i < typeKeys.Length; i++) {
				typeKeys[i] = null;
			}
			while(_MessageReceivers.Keys.Count > typeKeys.Length) {
				int expandToSize = typeKeys.Length * 2;
				typeKeys = new Type[expandToSize];
			}
			
			_MessageReceivers.Keys.CopyTo(typeKeys, 0);
			// The count is fixed before the loop, so message types first registered by a handler
			// during this delivery are not visited until the next message.
			for(int i = 0, count = _MessageReceivers.Keys.Count;
			    i < count;
			    i++)
			{
				Type key = typeKeys[i];
				Dictionary<LgFsm, MessageReceiver> receivers = _MessageReceivers[key];
				
				if (_HaltUpdates) break;

				if (messageType == key || messageType.IsSubclassOf(key))
				{
					//The code that acts on the message may enlarge the receivers dictionary
					//(a new fsm gets subscribed as it spins up), so iterate over a copy of the keys.
					for(int k = 0; k < keys.Length; k++) {
						keys[k] = null;
					}
					while(receivers.Keys.Count > keys.Length) {
						int expandToSize = keys.Length * 2;
						keys = new LgFsm[expandToSize];
					}
					
					receivers.Keys.CopyTo(keys, 0);
					
					// Fsms added by handlers are skipped the same way, and TryGetValue skips fsms
					// whose handler was removed mid-delivery.
					for(int j = 0, count2 = receivers.Keys.Count;
					    j < count2;
					    j++)
					{
						LgFsm fsm = keys[j];
						MessageReceiver thisReceiver;
						
						if (receivers.TryGetValue(keys[j], out thisReceiver))
						{
							_DeliverMessageToFsm(fsm, m, thisReceiver);
						}
					}
				}
			}
			
			_TypeKeys = typeKeys;
			_Keys = keys;
		}
		
		/// <summary>
		/// True when any matching type table is non-empty, so a handler on a base type counts for a
		/// derived message. Receiver ids are not consulted.
		/// </summary>
		internal bool _IsAnyoneListening(LgFsmMessage m)
		{
			bool bAnyoneListening = false;
			
			Type messageType = m.GetType();
			
			foreach(var receivers in _MessageReceivers) {
				if (messageType == receivers.Key || messageType.IsSubclassOf(receivers.Key))
				{
					if (receivers.Value.Count > 0) {
						bAnyoneListening = true;
					}
				}
			}
			
			return bAnyoneListening;
		}
		
		/// <summary>
		/// Exceptions, including those unwrapped by _DynamicInvoke, go to HandleFsmException, which
		/// treats them as fatal in debug builds.
		/// </summary>
		private void _DeliverMessageToFsm(LgFsm fsm, LgFsmMessage m, MessageReceiver thisReceiver)
		{
			try
			{
				if (m.IsReceiver(fsm.InstanceId))
				{
					//Could happen if the fsm left the state it registered from without unregistering
					LgBaseClass.DebugAssert(fsm.IsCurrentState(thisReceiver.registeredStateType), 
					                     "FSM is no longer in the expected state to recieve messages: " 
					                     + thisReceiver.registeredStateType);
					
					fsm._CurrentState._DynamicInvoke(thisReceiver.callback, new object[]{m});
				}
			}
			catch (Exception e) {
				HandleFsmException(fsm, e, LgBaseClass.IsDebug());
			}
		}
		
		/// <summary>
		/// Returns each of the fsm's receivers to the pool and drops its entry from every message
		/// type table.
		/// </summary>
		internal void _ClearMessageHandlersForFsm(LgFsm fsm)
		{
			foreach(var receivers in _MessageReceivers) {
				MessageReceiver thisReceiver;
				
				if (receivers.Value.TryGetValue(fsm, out thisReceiver))
				{
					_MessageReceiverPool.ReturnElement(thisReceiver);
					receivers.Value.Remove(fsm);
				}
			}
		}
		#endregion
	}
}
