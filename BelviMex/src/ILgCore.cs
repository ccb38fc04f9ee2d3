using System;
using UnityEngine;

using BelviMex.CoreClasses;

namespace BelviMex
{
	/// <summary>
	/// Public surface of the core; the status and logging helpers forward to LgBaseClass statics
	/// rather than to instance state.
	/// </summary>
	public abstract class ILgCore : LgBaseClass
	{
		/// <summary>
		/// Register a manager object with the rest of the core.
		/// 
		/// Note: All registered managers are alive for the entire life of the LgCore.
		/// 
		/// In the rare situation that two managers have an issue with each other as registered with this call,
		/// you can call DoInit() on that specific manager to force its initialization at the right time.
		/// </summary>
		/// <param name="manager">Manager to register</param>
		/// <returns></returns>
		public abstract bool RegisterManager(ILgCoreManager manager);

		/// <summary>
		/// Get an Lg Manager Handle.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public abstract T GetManager<T>() where T : class, ILgCoreManager;

		/// <summary>
		/// Try to get a manager handle.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public abstract T TryGetManager<T>() where T : class, ILgCoreManager;

		/// <summary>
		/// Attempt to retrieve an lg object using instance id
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="instanceId"></param>
		/// <returns></returns>
		public abstract T TryGetObjectById<T>(int instanceId) where T : LgObject;

		/// <summary>
		/// Attempt to retrieve an lg object using instance id. Assert on failure.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="instanceId"></param>
		/// <returns></returns>
		public abstract T GetObjectById<T>(int instanceId) where T : LgObject;

		/// <summary>
		/// Retrieve the number of objects tracked by LG
		/// </summary>
		/// <returns></returns>
		public abstract int GetObjectCount();

		/// <summary>
		/// Returns true if the core has been destroyed OR is in the process of shutting down.
		/// </summary>
		/// <returns></returns>
		public abstract bool IsShuttingDown();

		/// <summary>
		/// Returns true if LG Core is currently running.
		/// </summary>
		/// <returns></returns>
		public abstract bool IsRunning();

		/// <summary>
		/// Get host engine parameters.
		/// </summary>
		/// <returns></returns>
		public abstract LgJsonParamsDictionary GetParams();

		/// <summary>
		/// Set host engine parameters.
		/// </summary>
		/// <param name="paramsData"></param>
		public abstract void SetParams(LgJsonParamsDictionary paramsData);

		/// <summary>
		/// Get a unique device id that is consistent across executions.
		/// 
		/// Do not use this ID as a user tracking ID.
		/// 
		/// You should generate a GUID to store in DeviceData to be used as a user tracking ID.
		/// </summary>
		/// <returns></returns>
		public abstract string GetDeviceUniqueId();

		#region Helper Methods

		/// <summary>
		/// Wrapper for debug assert.
		/// 
		/// If condition fails, halts the game.
		/// </summary>
		/// <param name="bCondition"></param>
		/// <param name="message"></param>
		/// <param name="contextLevel"></param>
		public void DebugAssert(bool bCondition, string message, int contextLevel = 2)
		{
			LgBaseClass.DebugAssert(bCondition, message, contextLevel);
		}

		/// <summary>
		/// Wrapper for debug assert.
		/// 
		/// If condition fails, halts the game.
		/// </summary>
		/// <param name="bCondition"></param>
		/// <param name="message"></param>
		/// <param name="contextLevel"></param>
		public void Assert(bool bCondition, string message, int contextLevel = 2)
		{
			LgBaseClass.Assert(bCondition, message, contextLevel);
		}

		/// <summary>
		/// Write log output.
		/// </summary>
		/// <param name="message"></param>
		public void Log(System.Object message)
		{
			LgBaseClass.Log(message);
		}

		/// <summary>
		/// Write warning output.
		/// </summary>
		/// <param name="message"></param>
		public void LogWarning(System.Object message)
		{
			LgBaseClass.LogWarning(message);
		}

		/// <summary>
		/// Write error output.
		/// </summary>
		/// <param name="message"></param>
		public void LogError(System.Object message)
		{
			LgBaseClass.LogError(message);
		}

		/// <summary>
		/// Returns true if in a debug environment at the moment.
		/// </summary>
		/// <returns></returns>
		public bool IsDebug()
		{
			return LgBaseClass.IsDebug();
		}

		/// <summary>
		/// Register a root gameobject, and all its children, as an "Eternal" obect,
		/// meaning that the object will not destroyed upon level loads / core reloads.
		/// </summary>
		/// <param name="gameObject"></param>
		public void RegisterEternalObject(GameObject gameObject)
		{
			// Children are always included; call LgCoreReloader.RegisterEternalObject directly to
			// register only the root.
			LgCoreReloader.RegisterEternalObject(gameObject, true);
		}


		#endregion
	}
}
