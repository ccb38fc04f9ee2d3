/*
 * Defines the message types that carry ad SDK answers back to an fsm. Each field is stored under a
 * string key through GetValue/SetValue, and the getter gives a default when the key was never set.
 * Each type has a static Create that gets an instance from CreateMessage, fills every field and
 * turns null strings into empty ones. What Success means is chosen per type. It copies the
 * availability for requests and Finished for shows, and it means no error for the offer wall show
 * and the currency check.
 */
using static BelviMex.LgFsmMessages;

namespace LgFyber
{
    /// <summary>
    /// Messages of the ad service manager, each sent to the fsm that made the call.
    /// </summary>
    public static class LgFyberManagerMessages
    {
        /// <summary>
        /// Common base. For a request, Success means an ad is ready; for a show, that it was
        /// watched to the end. Error is empty unless the SDK failed.
        /// </summary>
        public abstract class LgFyberManagerMessage : LgFsmMessage
        {
            protected LgFyberManagerMessage() { }

            public bool Success
            {
                // The getter and setter must use the same key; if only one is renamed, reads fall
                // back to the default. With the default false, a message whose Success was never
                // set reads as a failure.
                get { return GetValue("Success", false); }
                set { SetValue("Success", value); }
            }

            public string Error
            {
                // An Error that was never set reads as empty, which is the same as no error.
                get { return GetValue("Error", string.Empty); }
                set { SetValue("Error", value); }
            }
        }

        public class VideoRequestResponse : LgFyberManagerMessage
        {
            public VideoRequestResponse() { }

            public bool HasVideo
            {
                get { return GetValue("HasVideo", false); }
                set { SetValue("HasVideo", value); }
            }

            public string PlacementId
            {
                get { return GetValue("PlacementId", string.Empty); }
                set { SetValue("PlacementId", value); }
            }

            public static VideoRequestResponse Create(string placementId, bool bHasVideo, string error)
            {
                VideoRequestResponse message = CreateMessage<VideoRequestResponse>();
                // A null placement is stored as empty, so PlacementId never reads as null.
                message.PlacementId = placementId ?? string.Empty;
                message.HasVideo = bHasVideo;
                // Success copies HasVideo, so a request that found no ad counts as a failure even
                // when Error is empty.
                message.Success = bHasVideo;
                message.Error = error ?? string.Empty;

                return message;
            }
        }

        /// <summary>
        /// Neither Canceled nor an Error means the video was watched and its reward is due.
        /// </summary>
        public class VideoShowResponse : LgFyberManagerMessage
        {
            public VideoShowResponse() { }

            /// <summary>
            /// The player closed the video before its end.
            /// </summary>
            public bool Canceled
            {
                get { return GetValue("Canceled", false); }
                set { SetValue("Canceled", value); }
            }

            public string PlacementId
            {
                get { return GetValue("PlacementId", string.Empty); }
                set { SetValue("PlacementId", value); }
            }

            public static VideoShowResponse Create(string placementId, bool bFinished, bool bCanceled, string error)
            {
                VideoShowResponse message = CreateMessage<VideoShowResponse>();
                message.PlacementId = placementId ?? string.Empty;
                // Success and Canceled come from separate SDK fields. With Finished false, Aborted
                // false and Error "x", both read false, and only Error tells why.
                message.Success = bFinished;
                message.Canceled = bCanceled;
                message.Error = error ?? string.Empty;

                return message;
            }
        }

        public class InterstitialRequestResponse : LgFyberManagerMessage
        {
            public InterstitialRequestResponse() { }

            public bool HasInterstitial
            {
                get { return GetValue("HasInterstitial", false); }
                set { SetValue("HasInterstitial", value); }
            }

            public static InterstitialRequestResponse Create(bool bHasInterstitial, string error)
            {
                InterstitialRequestResponse message = CreateMessage<InterstitialRequestResponse>();
                message.HasInterstitial = bHasInterstitial;
                // Success copies availability, as for video requests.
                message.Success = bHasInterstitial;
                message.Error = error ?? string.Empty;

                return message;
            }
        }

        public class InterstitialShowResponse : LgFyberManagerMessage
        {
            public InterstitialShowResponse() { }

            public bool Canceled
            {
                // Same meaning as VideoShowResponse.Canceled: closed before the end.
                get { return GetValue("Canceled", false); }
                set { SetValue("Canceled", value); }
            }

            public static InterstitialShowResponse Create(bool bFinished, bool bCanceled, string error)
            {
                InterstitialShowResponse message = CreateMessage<InterstitialShowResponse>();
                message.Success = bFinished;
                message.Canceled = bCanceled;
                message.Error = error ?? string.Empty;

                return message;
            }
        }

        public class OfferwallRequestResponse : LgFyberManagerMessage
        {
            public OfferwallRequestResponse() { }

            public bool HasOfferwall
            {
                get { return GetValue("HasOfferwall", false); }
                set { SetValue("HasOfferwall", value); }
            }

            public static OfferwallRequestResponse Create(bool bHasOfferwall, string error)
            {
                OfferwallRequestResponse message = CreateMessage<OfferwallRequestResponse>();
                message.HasOfferwall = bHasOfferwall;
                // A closed offer wall counts as a failed request, as for the other request
                // messages.
                message.Success = bHasOfferwall;
                message.Error = error ?? string.Empty;

                return message;
            }
        }

        /// <summary>
        /// Sent when the offer wall closes; what it earned is read with CheckCurrency.
        /// </summary>
        public class OfferwallShowResponse : LgFyberManagerMessage
        {
            public OfferwallShowResponse() { }

            public string CurrencyId
            {
                get { return GetValue("CurrencyId", string.Empty); }
                set { SetValue("CurrencyId", value); }
            }

            public static OfferwallShowResponse Create(string currencyId, bool bShown, string error)
            {
                OfferwallShowResponse message = CreateMessage<OfferwallShowResponse>();
                message.CurrencyId = currencyId ?? string.Empty;
                // The caller computes bShown from the error text; here it is only stored.
                message.Success = bShown;
                message.Error = error ?? string.Empty;

                return message;
            }
        }

        public class CheckCurrencyResponse : LgFyberManagerMessage
        {
            public CheckCurrencyResponse() { }

            public string CurrencyId
            {
                get { return GetValue("CurrencyId", string.Empty); }
                set { SetValue("CurrencyId", value); }
            }

            /// <summary>
            /// Currency earned since the last check; 0 when nothing was, or the check failed.
            /// </summary>
            public int CurrencyRewarded
            {
                get { return GetValue("CurrencyRewarded", 0); }
                set { SetValue("CurrencyRewarded", value); }
            }

            public static CheckCurrencyResponse Create(string currencyId, int currencyRewarded, string error)
            {
                CheckCurrencyResponse message = CreateMessage<CheckCurrencyResponse>();
                message.CurrencyId = currencyId ?? string.Empty;
                // Success is taken from the error alone, not from the amount: error null or empty
                // gives true, even when currencyRewarded is 0.
                message.Success = string.IsNullOrEmpty(error);
                // Worked case: currencyRewarded 50 with error "timeout" gives Success false and
                // CurrencyRewarded 0; with error null it gives true and 50.
                message.CurrencyRewarded = message.Success ? currencyRewarded : 0;
                // A null error is stored as empty. Success was computed from the raw argument, and
                // it gives the same result either way.
                message.Error = error ?? string.Empty;

                return message;
            }
        }
    }
}
