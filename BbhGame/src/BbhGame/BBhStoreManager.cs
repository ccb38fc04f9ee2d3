/*
 * Base for a store manager whose Load prepares the Facebook manager and registers a node-server
 * manager with the core when none exists.
 */
using LgFacebookManager;
using BelviMex;

namespace BbhGame
{
	public abstract class BBhStoreManager : LgCoreManagerFsm
	{
		protected BBhStoreManager()
		{
		}

		public static void Load()
		{
			ILgFacebookManager.Load();
			if (LgCoreLoader.GetCore().TryGetManager<IBbhNodeServerManager>() == null)
			{
				BbhNodeServerManagerImpementation item = new BbhNodeServerManagerImpementation();
				LgCoreLoader.GetCore().RegisterManager(item);
			}
		}

		public abstract void MakePurchase(string productId);
	}
}
