/*
 * Turns purchase reports into "purchase" events for the attribution tracker, with every value sent
 * as text in the invariant culture. Initialize must run first: it starts the tracker and sets the
 * flag that ReportPurchase checks, and a report made before then is logged as a warning instead.
 */
using System.Collections.Generic;
using System.Globalization;
using BelviMex.CoreClasses;
using LocalAppsFlyer;

namespace LgAppsFlyer
{
    /// <summary>
    /// The install attribution manager over the tracking SDK.
    /// </summary>
    public class LgAppsFlyerManagerImpl : ILgAppsFlyerManager
    {
        /// <summary>
        /// Set only by Initialize, and never cleared.
        /// </summary>
        private bool _bInitialized;
        private bool _bDebugLogs;

        public LgAppsFlyerManagerImpl()
        {
        }

        public override void Initialize(string appId, string devKey, bool bDebugLogs)
        {
            AttributionTracker.Init(appId, devKey, bDebugLogs);
            _bDebugLogs = bDebugLogs;
            _bInitialized = true;
        }

        public override void ReportPurchase(float revenue, string currency, string contentType, string contentId, int level, int score = -1)
        {
            if (!_bInitialized)
            {
                LgBaseClass.LogWarning("Purchase of " + contentId + " not reported: attribution is not initialized");
                return;
            }

            Dictionary<string, string> values = new Dictionary<string, string>();
            // Invariant culture keeps a dot as the decimal mark on any device locale, so 4.99 is
            // sent as "4.99", not "4,99".
            values.Add("revenue", revenue.ToString(CultureInfo.InvariantCulture));
            values.Add("currency", currency);
            values.Add("content_type", contentType);
            values.Add("content_id", contentId);
            values.Add("level", level.ToString(CultureInfo.InvariantCulture));
            // The default -1 leaves the score key out, while a score of 0 is still sent.
            if (score >= 0)
            {
                values.Add("score", score.ToString(CultureInfo.InvariantCulture));
            }

            AttributionTracker.TrackEvent("purchase", values);
            // Uses the same flag that Initialize passed to the tracker.
            if (_bDebugLogs)
            {
                LgBaseClass.Log("Reported purchase of " + contentId + ": " + revenue.ToString(CultureInfo.InvariantCulture) + " " + currency);
            }
        }
    }
}
