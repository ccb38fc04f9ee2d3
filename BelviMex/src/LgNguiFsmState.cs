using System;
using System.Collections.Generic;
using UnityEngine;
using BelviMex.CoreClasses;

namespace BelviMex
{
	/**
	 * An LgFsmState for NGUI screens: it wires widget click, press and hover events to methods of
	 * the state. The events only reach the state while it is its fsm's current state, and the
	 * state takes its handlers off the widgets when it is destroyed after exiting, so a screen
	 * never needs to remove them itself.
	 */
	public class LgNguiFsmState<T> : LgFsmState<T> where T : LgFsm
	{
		private enum EventKind
		{
			Click,
			Press,
			Hover
		}

		/// <summary>
		/// One event of one widget wired by this state, with the delegate that was put on the
		/// widget's listener, so exactly that delegate can be taken off again.
		/// </summary>
		private class WiredEvent
		{
			public UIEventListener listener;
			public EventKind kind;
			public UIEventListener.VoidDelegate voidDelegate;
			public UIEventListener.BoolDelegate boolDelegate;
		}

		private List<WiredEvent> _WiredEvents = new List<WiredEvent>();

		public LgNguiFsmState()
		{
		}

		#region Interface

		/// <summary>
		/// Calls handler when the widget is clicked. Replaces any click handler the widget had; a
		/// null handler only clears it.
		/// </summary>
		protected void SetClickHandler(GameObject go, Action<GameObject> handler)
		{
			UIEventListener listener = _GetListener(go);
			if (listener == null) {
				return;
			}

			WiredEvent wired = null;
			if (handler != null) {
				wired = new WiredEvent();
				wired.listener = listener;
				wired.kind = EventKind.Click;
				wired.voidDelegate = delegate(GameObject sender) {
					if (_IsActiveFor(wired)) {
						_Invoke(delegate { handler(sender); });
					}
				};
			}
			_Wire(listener, EventKind.Click, wired);
		}

		/// <summary>
		/// Calls handler with true when the widget is pressed and false when it is released.
		/// Replaces any press handler the widget had; a null handler only clears it.
		/// </summary>
		protected void SetPressHandler(GameObject go, Action<GameObject, bool> handler)
		{
			_SetBoolHandler(go, EventKind.Press, handler);
		}

		/// <summary>
		/// Calls handler with true when the pointer moves onto the widget and false when it leaves.
		/// Replaces any hover handler the widget had; a null handler only clears it.
		/// </summary>
		protected void SetHoverHandler(GameObject go, Action<GameObject, bool> handler)
		{
			_SetBoolHandler(go, EventKind.Hover, handler);
		}

		/// <summary>
		/// The fsm destroys a state right after its ExitState, so the widgets are released here.
		/// </summary>
		public override void Destroy()
		{
			_ReleaseAll();
			base.Destroy();
		}

		#endregion

		private void _SetBoolHandler(GameObject go, EventKind kind, Action<GameObject, bool> handler)
		{
			UIEventListener listener = _GetListener(go);
			if (listener == null) {
				return;
			}

			WiredEvent wired = null;
			if (handler != null) {
				wired = new WiredEvent();
				wired.listener = listener;
				wired.kind = kind;
				wired.boolDelegate = delegate(GameObject sender, bool state) {
					if (_IsActiveFor(wired)) {
						_Invoke(delegate { handler(sender, state); });
					}
				};
			}
			_Wire(listener, kind, wired);
		}

		private UIEventListener _GetListener(GameObject go)
		{
			LgBaseClass.DebugAssert(go != null, "Null game object passed to an ngui handler setter in state: " + this.ToString(), 3);
			if (go == null) {
				return null;
			}
			return UIEventListener.Get(go);
		}

		/// <summary>
		/// Puts the wired delegate on the listener in place of whatever handled that event before;
		/// a null wired event leaves the event without a handler.
		/// </summary>
		private void _Wire(UIEventListener listener, EventKind kind, WiredEvent wired)
		{
			// An earlier handler of this state on the same widget event is no longer ours to
			// release.
			_WiredEvents.RemoveAll(delegate(WiredEvent w) { return w.listener == listener && w.kind == kind; });

			switch (kind) {
			case EventKind.Click:
				listener.onClick = wired != null ? wired.voidDelegate : null;
				break;
			case EventKind.Press:
				listener.onPress = wired != null ? wired.boolDelegate : null;
				break;
			case EventKind.Hover:
				listener.onHover = wired != null ? wired.boolDelegate : null;
				break;
			}

			if (wired != null) {
				_WiredEvents.Add(wired);
			}
		}

		/// <summary>
		/// True while this state is its fsm's current state. An event that comes after the state
		/// was left takes its own delegate off the widget and is dropped.
		/// </summary>
		private bool _IsActiveFor(WiredEvent wired)
		{
			bool bActive = _parentFsm != null && !_parentFsm.WasDestroyed() && _parentFsm.IsCurrentStateInstance(this);
			if (!bActive) {
				_Unwire(wired);
				_WiredEvents.Remove(wired);
			}
			return bActive;
		}

		/// <summary>
		/// Handlers run from the widget's event; their exceptions go to the fatal exception
		/// handler like those of message handlers.
		/// </summary>
		private void _Invoke(Action call)
		{
			try {
				call();
			} catch (Exception e) {
				HandleFatalException(e);
			}
		}

		/// <summary>
		/// Takes the delegate off its widget, unless something else has replaced it meanwhile.
		/// </summary>
		private static void _Unwire(WiredEvent wired)
		{
			if (wired.listener == null) {
				return;
			}

			switch (wired.kind) {
			case EventKind.Click:
				wired.listener.onClick -= wired.voidDelegate;
				break;
			case EventKind.Press:
				wired.listener.onPress -= wired.boolDelegate;
				break;
			case EventKind.Hover:
				wired.listener.onHover -= wired.boolDelegate;
				break;
			}
		}

		private void _ReleaseAll()
		{
			for (int i = 0; i < _WiredEvents.Count; i++) {
				_Unwire(_WiredEvents[i]);
			}
			_WiredEvents.Clear();
		}
	}
}
