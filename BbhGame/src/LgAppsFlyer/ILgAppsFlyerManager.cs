using BelviMex;

namespace LgAppsFlyer
{
    /// <summary>
    /// The install attribution service: reports what players buy.
    /// </summary>
    public abstract class ILgAppsFlyerManager : LgCoreManagerFsm
    {
        /// <summary>
        /// Starts tracking for the app (its package name) with the developer key. Reports made
        /// before this are dropped.
        /// </summary>
        public abstract void Initialize(string appId, string devKey, bool bDebugLogs);

        /// <summary>
        /// Reports a purchase: its price in currency, what kind of item and which item it was,
        /// and the player's level. score is reported too unless it is negative (not given).
        /// </summary>
        public abstract void ReportPurchase(float revenue, string currency, string contentType, string contentId, int level, int score = -1);

        protected ILgAppsFlyerManager() { }

        #region Singleton
        /// <summary>
        /// Registers one implementation only if none exists, so repeated calls are harmless.
        /// </summary>
        public static void Load()
        {
            if (LgCoreLoader.GetCore().TryGetManager<ILgAppsFlyerManager>() != null) return;

            LgAppsFlyerManagerImpl appsFlyerManager = new LgAppsFlyerManagerImpl();
            LgCoreLoader.GetCore().RegisterManager(appsFlyerManager);
        }

        public static ILgAppsFlyerManager AFManager
        {
            get { return LgCoreLoader.GetCore().GetManager<ILgAppsFlyerManager>() as ILgAppsFlyerManager; }
        }
        #endregion
    }
}
