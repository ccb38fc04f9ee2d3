/*
 * Runs a work enumerator as a Unity coroutine on a GameObject taken from the coroutine manager's
 * pool, whose LgCoroutineMonobehavior is linked back to this wrapper. When the work finishes, or
 * Cancel is called, the wrapper adds itself to the manager's CompletedRoutines list; the manager
 * later calls Cleanup, which fires the complete or cancelled callback and returns the GameObject
 * to the pool. The coroutine manager must be loaded before any LgCoroutine is made.
 */
using System;
using System.Collections;

using BelviMex;
using BelviMex.CoreClasses;


namespace BelviMex.CoroutineManager
{
    public class LgCoroutine : BelviMex.CoreClasses.LgBaseClass
	{
		// used to know if the delegate should be cleaned up..
		bool Complete = false;
		bool Cancelled = false;

		internal Action<LgCoroutine> CompleteCallback;
		internal Action<LgCoroutine> CancelledCallback;

		UnityEngine.GameObject GoParent;
		string Name;

		public LgCoroutine( IEnumerator workFunc, Action <LgCoroutine> completeCallback = null, Action <LgCoroutine> cancelledCallback = null)
		{
            LgBaseClass.DebugAssert(LgBaseClass.CoroutineManagerImplementation != null, "Coroutine manager has not been loaded.");

            GoParent = LgBaseClass.CoroutineManagerImplementation.CoroutineGos.UseElement();
			LgCoroutineMonobehavior lgcomono = GoParent.GetComponent<LgCoroutineMonobehavior>();
			lgcomono._Coroutine = this;
			// The coroutine starts before the name and callbacks are set. A routine that ends at
			// once only queues the wrapper here; the callbacks run later in Cleanup, after this
			// constructor has finished.
			lgcomono.StartCoroutine( Start( workFunc ));
			
			Name = workFunc.GetType().ToString();
			CompleteCallback = completeCallback;
			CancelledCallback = cancelledCallback;
		}
		
		// use me to create a clean coroutine
		public static LgCoroutine WaitForSeconds( float time, Action <LgCoroutine> completeCallback = null, Action <LgCoroutine> cancelledCallback = null)
		{
			return new LgCoroutine( _WaitForSeconds(time), completeCallback, cancelledCallback);
		}
		static IEnumerator _WaitForSeconds( float time )
		{
			yield return new UnityEngine.WaitForSeconds(time);
		}
		
		public static LgCoroutine WaitForFixedUpdate( Action <LgCoroutine> completeCallback = null, Action <LgCoroutine> cancelledCallback = null)
		{
			return new LgCoroutine( _WaitForFixedUpdate(), completeCallback, cancelledCallback);
		}
		static IEnumerator _WaitForFixedUpdate()
		{
			yield return new UnityEngine.WaitForFixedUpdate();
		}
		
		public string GetName()
		{
			return Name;
		}
		
		public bool IsComplete()
		{
			return Complete;
		}
		
		public bool IsCancelled()
		{
			return Cancelled;
		}
		
		// forcibly invoked by the manager when IsComplete() == true or IsCancelled() == true
		internal void Cleanup()
		{
			// Cancel does nothing once Complete is set, and stopping the coroutine keeps Complete
			// from being set, so at most one branch applies.
			if( Cancelled )
			{
				if( CancelledCallback != null )
				{
					CancelledCallback( this );
				}
			}
			else if( Complete )
			{
				if( CompleteCallback != null )
				{
					CompleteCallback( this );
				}
			}
			else
			{
				LgBaseClass.DebugAssert(false, "Got cleanup call to LgCoroutine when we shouldnt have?!");
			}

			// The GameObject goes back to the pool and the link and callbacks are dropped.
			// Complete or Cancelled stays set, so a later Cancel returns early instead of using
			// the null GoParent.
			LgBaseClass.CoroutineManagerImplementation.CoroutineGos.ReturnElement( GoParent );
			LgCoroutineMonobehavior lgcomono = GoParent.GetComponent<LgCoroutineMonobehavior>();
			lgcomono._Coroutine = null;
			GoParent = null;

			CancelledCallback = null;
			CompleteCallback = null;
		}
		
		public void Cancel()
		{
			if( Complete || Cancelled )
			{
				return;
			}
			LgCoroutineMonobehavior lgcomono = GoParent.GetComponent<LgCoroutineMonobehavior>();
			// Stopping the coroutines halts Start, so this wrapper is queued only once, as
			// cancelled.
			lgcomono.StopAllCoroutines();
			Cancelled = true;
			LgBaseClass.CoroutineManagerImplementation.CompletedRoutines.Add( this );
		}
		
		IEnumerator Start( IEnumerator routine)
		{
			Complete = false;
			// A null routine skips the loop and completes on the first step.
			while( routine != null && routine.MoveNext())
			{
				// Passing each yielded value on lets Unity honour waits such as WaitForSeconds
				// inside the work.
				yield return routine.Current;
			}
			Complete = true;
			LgBaseClass.CoroutineManagerImplementation.CompletedRoutines.Add( this );
		}
	}
}
