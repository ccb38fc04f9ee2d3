/*
 * Abstract purchase manager. Load registers a BBhPurchaseManagerImpl with the core only when no
 * BbhPurchaseManager is registered, so repeated Load calls leave a single instance.
 */
using LgFacebookManager;
using BelviMex;

namespace BbhGame
{
	public abstract class BbhPurchaseManager : LgCoreManagerFsm
	{
		protected BbhPurchaseManager()
			: base() {}

        public abstract void Initialize();
        public abstract void MakePurchase(string productId, int quantity = 1);

        public static void Load()
        {
            if (LgCoreLoader.GetCore().TryGetManager<BbhPurchaseManager>() == null)
            {
                BBhPurchaseManagerImpl inst = new BBhPurchaseManagerImpl();
                LgCoreLoader.GetCore().RegisterManager(inst);
            }
        }
	}
}
