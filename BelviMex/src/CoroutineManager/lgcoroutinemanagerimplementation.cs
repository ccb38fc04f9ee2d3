/*
 * Keeps the pool of GameObjects that host LgCoroutine instances and cleans up finished ones. The
 * constructor builds a persistent pool parent under the core's GameObject and a template carrying
 * LgCoroutineMonobehavior, creates the pool from it, then enters IdleState. On each high-frequency
 * update IdleState calls Cleanup on every queued coroutine and then empties the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BelviMex.CoreClasses;


namespace BelviMex.CoroutineManager
{
    internal class LgCoroutineManagerImplementation : ILgCoroutineManager
    {
        internal LgGameObjectPool CoroutineGos;
		internal List <LgCoroutine> CompletedRoutines;
		GameObject PoolParent;
		
        public class IdleState : LgFsmState<LgCoroutineManagerImplementation>
        {
            public IdleState()
                : base()
            {
            }
            
			protected override void EnterState()
			{
				SetHighFrequencyUpdateHandler(HfqUpdate);
			}
			
			public void HfqUpdate()
			{
				if( parentFsm.CompletedRoutines.Count > 0 )
				{
					// Count is read on every pass, so a coroutine queued by a callback during this
					// loop is cleaned up in the same pass before the list is cleared.
					for(int i=0; i<parentFsm.CompletedRoutines.Count; i++)
					{
						LgCoroutine routine = parentFsm.CompletedRoutines[i];
						routine.Cleanup();
					}
					// conveniently cleanup into the pool...
					parentFsm.CompletedRoutines.Clear();
				}
			}
        }
              
        public LgCoroutineManagerImplementation() : base()
		{
			CompletedRoutines = new List <LgCoroutine>();
			
			PoolParent = new GameObject();
			PoolParent.name = "LgCoroutinePool";
			PoolParent.transform.parent = LgCoreLoaderImplementation.GoParent.transform;
			GameObject.DontDestroyOnLoad(PoolParent);
			
			GameObject backFaceCullingGo = new GameObject();
			backFaceCullingGo.AddComponent<LgCoroutineMonobehavior>();
			UnityEngine.Object.DontDestroyOnLoad( backFaceCullingGo );
			backFaceCullingGo.transform.parent = PoolParent.transform;
			backFaceCullingGo.name = "LgCoroutineGOTemplate";
			
			// Pool elements must carry the LgCoroutineMonobehavior that LgCoroutine fetches with
			// GetComponent.
			CoroutineGos = new LgGameObjectPool("LgCoroutineGO", 
				backFaceCullingGo, 
				true,
				10, 20);

			SwapState( new IdleState() );
		}
        
		public override void Destroy()
		{
			base.Destroy();
			GameObject.DestroyObject(PoolParent);
			CoroutineGos.Destroy();
		}
		
		public override int GetActiveCoroutineCount()
		{
			// A coroutine keeps its pool element until Cleanup, so finished coroutines that are
			// still queued are counted too.
			return CoroutineGos.GetActiveCount();
		}
    }
}
