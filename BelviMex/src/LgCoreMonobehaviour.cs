using UnityEngine;

namespace BelviMex
{
    /// <summary>
    /// This is a mono behavior object that has been initiated from the LgCoreLoader.
    /// It is used to interface the LgCore/ILgCore with the rest of Unity.
    /// </summary>
    internal class LgCoreMonobehaviour : MonoBehaviour
	{
        public LgCoreImplementation Core;

		public void OnValidate()
		{
			// Called by unity when the editor variables change.
		}

		#region LgCore Core implementations
		/// <summary>
		/// DoStart runs in Unity's Start, one frame step after CreateCore; until then the core is
		/// only loading.
		/// </summary>
		public void Start()
		{
            if (Core != null)
            {
                Core.DoStart();
            }
        }

        public void FixedUpdate()
        {
            if (Core != null)
            {
                Core.DoFixedUpdate();
            }
            // Called by unity after every fixed time step, here we tick the core forward.
        }

        public void Update()
        {
            if (Core != null)
            {
                Core.DoUpdate();
            }
            // Called by unity, here we tick the core forward.
        }

        public void OnGUI()
        {
            if (Core != null)
            {
                Core.DoOnGUI();
            }
            // Called by unity, here we tick the core forward.
        }

        public void LateUpdate()
        {
            if (Core != null)
            {
                Core.DoLateUpdate();
            }
            // Called by unity after Update() and any other update calls, here we tick the core forward.
        }

        /// <summary>
        /// Quit goes straight to core teardown; the loader itself is not cleared here.
        /// </summary>
        public void OnApplicationQuit()
        {
            if (Core != null)
            {
                Core.DoOnApplicationQuit();
            }
            // Called by unity when the application is quitting, clean up.
        }

        public void OnApplicationPause(bool bPaused)
        {
            if (Core != null)
            {
                Core.DoOnApplicationPause(bPaused);
            }
            // Called by unity when the application is paused, do pause behavior.
        }
        #endregion

    }
}
