/*
 * Abstract base for the ad manager. Load makes sure the webplayer manager is loaded, then
 * registers a BbhSuperSonicImpl only if no manager of this type is registered yet, so repeated
 * Load calls add no duplicates.
 */
using UnityEngine;
using BelviMex;
using BelviMex.WebplayerManager;
using   BbhGame;

namespace   BbhGame
{
	public abstract class IBbhSupersonicManager : LgCoreManagerFsm
	{
		public static void Load()
		{
			ILgWebplayerManager.Load();
			
			if(LgCoreLoader.GetCore().TryGetManager<IBbhSupersonicManager>() == null)
			{
				BbhSuperSonicImpl impl = new BbhSuperSonicImpl();
				
				LgCoreLoader.GetCore().RegisterManager(impl);
			}
		}

		public bool IsInitialized
		{
			get
			{
				return _isInited;
			}
		}
		
		public abstract bool CanShowAds
		{
			get;
		}
			
		/// <summary>
		/// Starts false and is exposed read-only through IsInitialized. The implementation's
		/// ShowVideoAd and CloseVideoAd assert on it.
		/// </summary>
		protected bool _isInited = false;

		public abstract void Init();
		
		public abstract void ShowVideoAd();
		public abstract void CloseVideoAd();

		protected IBbhSupersonicManager()
		{}
	}
}
