using System;
using UnityEngine;

using BelviMex.CoreClasses;

namespace BelviMex
{
    /// <summary>
    /// LgCore is automatically initialized when the scene loads.
    /// 
    /// The LgCore is responsible for managing LgObjects and LgManagers, LgObject factories and a few other
    /// ancillary structures that are critical to the Lg Miteno environment to function.
    /// 
    /// </summary>
    internal class LgCoreLoaderImplementation : LgCoreLoader
    {
        #region Static Variables
        /// <summary>
        /// Returns the parent game object of the core, if one is loaded.
        /// </summary>
        /// <returns></returns>
        public static GameObject GoParent
        {
            get
            {
                GameObject gameObject = null;
                if (_CoreLoader != null)
                {
                    gameObject = _CoreLoader._GoParent;
                }

                return gameObject;
            }
        }
        #endregion

        internal LgCoreImplementation _Core = null;
        private LgCoreMonobehaviour _CoreMb = null;
        private GameObject _GoParent = null;

        #region Core management methods
        public LgCoreLoaderImplementation(GameObject goParent, Type mainFsm)
        {
            // Assert reports the failure but execution continues, so a null parent still fails at
            // GetComponent below.
            Assert(goParent != null, "Null game object passed to CreateCore()");
            _GoParent = goParent;

            _Core = new LgCoreImplementation(mainFsm);

            // Create/Destroy game objects many times over the life of the game - ensure that we do not drift away
            // from clean memory allocation.
            DebugAssert(goParent.GetComponent<LgCoreMonobehaviour>() == null, "CoreMonobehaviour already running!?");
            _CoreMb = goParent.AddComponent<LgCoreMonobehaviour>();
            _CoreMb.Core = _Core;

            // Keeps the core component across scene loads; the reloader scene destroys other
            // objects, not this one.
            GameObject.DontDestroyOnLoad(_CoreMb);
        }

        public void Destroy()
        {
            if (_Core != null)
            {
                // Core teardown is skipped if DoStart never ran, but the component is still
                // removed.
                if (_Core.IsRunning())
                {
                    _Core.Destroy();
                }
                _Core = null;
            }

            if (_CoreMb != null)
            {
                GameObject.Destroy(_CoreMb);
                _CoreMb = null;
            }

        }

        #endregion


    }
}
