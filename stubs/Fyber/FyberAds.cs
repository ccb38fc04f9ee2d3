// Stand-in for the Fyber ad SDK entry point: there are no ads here, so every video, interstitial and offer wall request answers "no fill", showing answers an error, and the currency check finds nothing earned. Answers come back at once through the callbacks.
using System;

namespace LocalFyber
{
    public static class FyberAds
    {
        private const string NotStarted = "The SDK is not started";
        private const string NoAdLoaded = "No ad is loaded";

        public static bool IsStarted { get; private set; }
        public static string AppId { get; private set; }
        public static string UserId { get; private set; }

        /// <summary>Starting again with other values replaces them.</summary>
        public static void Start(string appId, string securityToken, string userId)
        {
            AppId = appId;
            UserId = userId;
            IsStarted = true;
        }

        public static void RequestRewardedVideo(string placementId, Action<AdAvailability> callback)
        {
            callback(NoFill());
        }

        public static void ShowRewardedVideo(string placementId, Action<AdShowResult> callback)
        {
            callback(NothingToShow());
        }

        public static void RequestInterstitial(Action<AdAvailability> callback)
        {
            callback(NoFill());
        }

        public static void ShowInterstitial(Action<AdShowResult> callback)
        {
            callback(NothingToShow());
        }

        public static void RequestOfferWall(Action<AdAvailability> callback)
        {
            callback(NoFill());
        }

        public static void ShowOfferWall(string currencyId, Action<AdShowResult> callback)
        {
            callback(NothingToShow());
        }

        /// <summary>No offer can be completed here, so nothing is ever earned.</summary>
        public static void CheckVirtualCurrency(string currencyId, Action<CurrencyResult> callback)
        {
            CurrencyResult result = new CurrencyResult { CurrencyId = currencyId, DeltaOfCoins = 0 };
            if (!IsStarted) result.Error = NotStarted;
            callback(result);
        }

        private static AdAvailability NoFill()
        {
            return new AdAvailability { Available = false, Error = IsStarted ? null : NotStarted };
        }

        private static AdShowResult NothingToShow()
        {
            return new AdShowResult { Error = IsStarted ? NoAdLoaded : NotStarted };
        }
    }
}
