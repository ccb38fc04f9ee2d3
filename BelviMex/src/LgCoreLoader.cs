using UnityEngine;
using System;

using BelviMex.CoreClasses;

namespace BelviMex
{
	public abstract class LgCoreLoader : LgBaseClass
	{
		internal static LgCoreLoaderImplementation _CoreLoader = null;

		protected LgCoreLoader()
		{
		}

		/// <summary>
		/// Create the core on the given parent game object, running the given main fsm.
		/// </summary>
		/// <param name="goParent"></param>
		/// <param name="mainFsm"></param>
		public static void CreateCore(GameObject goParent, Type mainFsm)
		{
			ILgCore instance = null;

			// A second CreateCore keeps the existing core and ignores the new parent and FSM type.
			if (_CoreLoader != null)
			{
				LogWarning("Attempting to initialize a second LgCoreLoader when one is already active.");
			}
			else
			{
				_CoreLoader = new LgCoreLoaderImplementation( goParent, mainFsm);
			}

			// The reload scene must be in the build; ReloadCore depends on loading it by name.
			EditorAssertSceneIsAvailable("LgCoreReloader");
		}

		public static ILgCore GetCore()
		{
			// Throws when no core has been created or after DestroyCore, since the loader is then
			// null.
			return _CoreLoader._Core;
		}

		public static GameObject GetCoreGameObject()
		{
			return LgCoreLoaderImplementation.GoParent;
		}

		internal static LgCoreImplementation GetCoreImplementation()
		{
			return _CoreLoader._Core;
		}

		public static bool IsRunning()
		{
			// A core that is shutting down counts as not running, which is what stops
			// LgSafeMonobehavior hooks during teardown.
			if (_CoreLoader != null && _CoreLoader._Core != null && _CoreLoader._Core.IsRunning() && !_CoreLoader._Core.IsShuttingDown())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Destroys the LG core and runs the "LgCoreReloader" scene (1st scene) 
		/// to re-init the core/unity.
		/// </summary>
		public static void ReloadCore(string sceneToLaunch = null)
		{
			// Stop all fsm updates before the reload to be safe.
			FsmManagerImplementation.StopAllUpdates();

			EditorAssertSceneIsAvailable(sceneToLaunch);

			// Stored statically because it must survive the scene change into the reloader; null
			// or empty means scene 0.
			LgCoreReloader.SceneToLoad = sceneToLaunch;
			if (Application.isLoadingLevel)
			{
				LogError("Call to ReloadCore() when a level is already loading.");
			}
			// Only sets a flag; the actual destroy and scene load happen in the next
			// DoFixedUpdate.
			GetCoreImplementation().CoreImplementation.SetReloadCoreFlag();
		}

		public static void DestroyCore()
		{
			if (_CoreLoader != null)
			{
				_CoreLoader.Destroy();
				// Cleared after Destroy so IsRunning stays meaningful while managers are torn
				// down.
				_CoreLoader = null;
			}
		}
	}
}
