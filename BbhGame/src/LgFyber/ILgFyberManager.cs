using BelviMex;

namespace LgFyber
{
    /// <summary>
    /// The ad service: rewarded videos, interstitials and the offer wall, and the currency the
    /// offer wall earned. Each call that takes an fsm id answers that fsm with a message of
    /// LgFyberManagerMessages.
    /// </summary>
    public abstract class ILgFyberManager : LgCoreManagerFsm
    {
        /// <summary>
        /// True after a video request was filled, until that video is shown.
        /// </summary>
        public abstract bool HasVideoAd { get; }

        /// <summary>
        /// True after an interstitial request was filled, until it is shown.
        /// </summary>
        public abstract bool HasInterstitial { get; }

        /// <summary>
        /// Starts the SDK for this app and user; calling it again restarts it with the new values.
        /// unityAdDisplayPercentage and unityAdsAppId set up the second ad network.
        /// </summary>
        public abstract void Initialize(string appId, string securityToken, string userId, bool bDebugLogs,
                                        int unityAdDisplayPercentage, string unityAdsAppId);

        /// <summary>
        /// Answers VideoRequestResponse.
        /// </summary>
        public abstract void VideoAdRequest(int fsmid, string placementId);

        /// <summary>
        /// Answers VideoShowResponse.
        /// </summary>
        public abstract void VideoAdShow(int fsmid, string placementId);

        /// <summary>
        /// Answers InterstitialRequestResponse.
        /// </summary>
        public abstract void InterstitialAdRequest(int fsmid);

        /// <summary>
        /// Answers InterstitialShowResponse.
        /// </summary>
        public abstract void InterstitialAdShow(int fsmid);

        /// <summary>
        /// Answers OfferwallRequestResponse.
        /// </summary>
        public abstract void OfferwallRequest(int fsmid);

        /// <summary>
        /// Answers OfferwallShowResponse when the offer wall closes.
        /// </summary>
        public abstract void OfferwallShow(int fsmid, string currencyId);

        /// <summary>
        /// Answers CheckCurrencyResponse with the currency earned since the last check.
        /// </summary>
        public abstract void CheckCurrency(int fsmid, string currencyId);

        protected ILgFyberManager() { }

        #region Singleton
        /// <summary>
        /// Registers one implementation only if none exists, so repeated calls are harmless.
        /// </summary>
        public static void Load()
        {
            if (LgCoreLoader.GetCore().TryGetManager<ILgFyberManager>() != null) return;

            LgFyberManagerImpl fyberManager = new LgFyberManagerImpl();
            LgCoreLoader.GetCore().RegisterManager(fyberManager);
        }

        public static ILgFyberManager FyberManager
        {
            get { return LgCoreLoader.GetCore().GetManager<ILgFyberManager>() as ILgFyberManager; }
        }
        #endregion
    }
}
