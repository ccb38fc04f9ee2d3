/*
 * Wraps the static FyberAds calls. Each public method starts one SDK call and passes it a
 * callback, and that callback builds the matching LgFyberManagerMessages message and sends it to
 * the fsm id given to the call. The lambdas capture fsmid and placementId, so overlapping calls
 * each answer their own caller. The only state is two flags. Request callbacks set them and show
 * calls clear them, and they back HasVideoAd and HasInterstitial.
 */
using BelviMex.CoreClasses;
using LocalFyber;

namespace LgFyber
{
    /// <summary>
    /// The ad service manager over the ad SDK. Each SDK answer is queued to the calling fsm, so
    /// it arrives on the next message delivery even when the SDK answered inside the call.
    /// </summary>
    public class LgFyberManagerImpl : ILgFyberManager
    {
        /// <summary>
        /// One flag for every placement. A filled request for placement A followed by an empty one
        /// for B leaves it false.
        /// </summary>
        private bool _bHasVideoAd;
        /// <summary>
        /// Works like the video flag: the last interstitial request's answer sets it, and a show
        /// clears it.
        /// </summary>
        private bool _bHasInterstitial;

        public LgFyberManagerImpl()
        {
        }

        public override bool HasVideoAd
        {
            get { return _bHasVideoAd; }
        }

        public override bool HasInterstitial
        {
            get { return _bHasInterstitial; }
        }

        public override void Initialize(string appId, string securityToken, string userId, bool bDebugLogs,
                                        int unityAdDisplayPercentage, string unityAdsAppId)
        {
            FyberAds.Start(appId, securityToken, userId);
            // With bDebugLogs false, Start still runs; only the log line is skipped.
            if (bDebugLogs)
            {
                LgBaseClass.Log("Ads started for app " + appId + ", user " + userId + "; second network " + unityAdsAppId +
                                " shown " + unityAdDisplayPercentage + "% of the time");
            }
        }

        public override void VideoAdRequest(int fsmid, string placementId)
        {
            // placementId is captured, so the answer names the placement it was asked for even if
            // another request is made meanwhile.
            FyberAds.RequestRewardedVideo(placementId, result =>
            {
                // Overwritten by every answer, so the latest request decides HasVideoAd.
                _bHasVideoAd = result.Available;
                SendMessage(LgFyberManagerMessages.VideoRequestResponse.Create(placementId, result.Available, result.Error), fsmid);
            });
        }

        /// <summary>
        /// A video is shown once: HasVideoAd is false again afterwards.
        /// </summary>
        public override void VideoAdShow(int fsmid, string placementId)
        {
            // Cleared before the SDK call, not in its callback. HasVideoAd is false from the
            // moment a show starts, whatever the show's result, so another VideoAdRequest is
            // needed.
            _bHasVideoAd = false;
            FyberAds.ShowRewardedVideo(placementId, result =>
            {
                // Finished becomes Success and Aborted becomes Canceled.
                SendMessage(LgFyberManagerMessages.VideoShowResponse.Create(placementId, result.Finished, result.Aborted, result.Error), fsmid);
            });
        }

        public override void InterstitialAdRequest(int fsmid)
        {
            FyberAds.RequestInterstitial(result =>
            {
                _bHasInterstitial = result.Available;
                SendMessage(LgFyberManagerMessages.InterstitialRequestResponse.Create(result.Available, result.Error), fsmid);
            });
        }

        /// <summary>
        /// An interstitial is shown once: HasInterstitial is false again afterwards.
        /// </summary>
        public override void InterstitialAdShow(int fsmid)
        {
            // As for videos: cleared up front, so HasInterstitial stays false until the next
            // filled request.
            _bHasInterstitial = false;
            FyberAds.ShowInterstitial(result =>
            {
                SendMessage(LgFyberManagerMessages.InterstitialShowResponse.Create(result.Finished, result.Aborted, result.Error), fsmid);
            });
        }

        public override void OfferwallRequest(int fsmid)
        {
            // No flag is kept for the offer wall; availability exists only in the message.
            FyberAds.RequestOfferWall(result =>
            {
                SendMessage(LgFyberManagerMessages.OfferwallRequestResponse.Create(result.Available, result.Error), fsmid);
            });
        }

        public override void OfferwallShow(int fsmid, string currencyId)
        {
            FyberAds.ShowOfferWall(currencyId, result =>
            {
                // Success comes only from the error text: a null or empty Error gives true.
                SendMessage(LgFyberManagerMessages.OfferwallShowResponse.Create(currencyId, string.IsNullOrEmpty(result.Error), result.Error), fsmid);
            });
        }

        public override void CheckCurrency(int fsmid, string currencyId)
        {
            FyberAds.CheckVirtualCurrency(currencyId, result =>
            {
                // DeltaOfCoins is passed even on failure; CheckCurrencyResponse.Create sets it to
                // 0 when there is an error.
                SendMessage(LgFyberManagerMessages.CheckCurrencyResponse.Create(currencyId, result.DeltaOfCoins, result.Error), fsmid);
            });
        }
    }
}
