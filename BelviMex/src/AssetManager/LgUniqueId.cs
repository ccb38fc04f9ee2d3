/*
 * Keeps an integer id on a GameObject, with zero meaning unset, and issues new ids from a static
 * counter that never falls behind the current Unix second. On destroy the id is deregistered from
 * the asset manager if the core and that manager still exist, and any exception is ignored.
 */
using BelviMex.CoreClasses;
using UnityEngine;

namespace BelviMex.AssetManager
{
	public class LgUniqueId : MonoBehaviour
	{
		public const int UID_UNDEFINED = 0;

		static int UID_CURRENT;
		public int UniqueId;

		internal static bool bBitchAboutDupeIds;
		private bool bRegistered;
		private float _TestDeltaTime = 1000;

		public static int GetUID(GameObject go)
		{
			int uid = UID_UNDEFINED;
			LgUniqueId uniqueId = go.GetComponent<LgUniqueId>();
			if (uniqueId != null)
			{
				uid = uniqueId.UniqueId;
			}
			return uid;
		}
		
		public static bool IsValid(int uid)
		{
			bool bIsValid = false;
			if (uid != UID_UNDEFINED)
				bIsValid = true;
			return bIsValid;
		}
		
		public static int GetNewUID()
		{
			int unixTime = (int)LgDateTime.GetSecondsFromEpoch();
			// If the counter is behind the clock, it jumps to the clock before incrementing: a
			// counter of 100 at second 500 yields 501, and a second call in that same second
			// yields 502.
			if (UID_CURRENT <= unixTime)
				UID_CURRENT = unixTime;
			UID_CURRENT++;
			return UID_CURRENT;
		}

		
		private bool TryRegister()
		{
			bool bOk = false;
			try
			{
				if (LgCoreLoader.IsRunning())
				{
					LgBaseClass.AssetManagerImplementation.RegisterUidForGameObject(gameObject, bBitchAboutDupeIds);
					bOk = true;
				}
			}
			catch{}
			return bOk;
		}
		

		void OnDestroy()
		{
			try
			{
				if (LgCoreLoader.IsRunning() && LgCoreLoader.GetCore().TryGetManager<ILgAssetManager>() != null)
				{ 
					LgBaseClass.AssetManagerImplementation.DeregisterUid(UniqueId);
				}
			}
			catch{}
		}

	}
}
