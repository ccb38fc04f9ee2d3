using BelviMex;
using BelviMex.CoreClasses;
using BelviMex.HttpManager;

namespace BelviMex.MetricsManager
{
    /// <summary>
    /// Public interface of the metrics manager: tracked events with their properties, super
    /// properties sent with every event, and per-user metrics.
    /// </summary>
    public abstract class ILgMetricsManager : LgCoreManagerFsm
    {
        #region Reporting

        public abstract void InitMixpanel(string productName, string productPrefix, string token);

        /// <summary>
        /// Starts posting the queued events under the given unique id.
        /// </summary>
        public abstract void BeginReporting(string uniqueId);
        public abstract void StopReporting();

        /// <summary>
        /// Posts go through the relay server set on the HTTP manager instead of straight to the
        /// metrics service.
        /// </summary>
        public abstract void UseRelayServer(bool bUseRelay);

        #endregion

        #region Events

        public abstract void TrackEvent(string eventName);
        public abstract void IgnoreEvent(string eventName);

        /// <summary>
        /// A super property is sent with every event from now on; a null value removes it.
        /// </summary>
        public abstract void AddSuperProperty(string key, object value);

        /// <summary>
        /// A property is sent with the next tracked event only.
        /// </summary>
        public abstract void AddProperty(string key, object value);

        #endregion

        #region User metrics

        public abstract void UserMetrics_Enabled(bool bEnabled);

        /// <summary>
        /// A null or empty uniqueId means the id given to BeginReporting.
        /// </summary>
        public abstract void UserMetrics_Set(string key, object value, string uniqueId = null);
        public abstract void UserMetrics_SetOnce(string key, object value, string uniqueId = null);
        public abstract void UserMetrics_Add(string key, object value, string uniqueId = null);
        public abstract void UserMetrics_Add_Revenue(float value);

        #endregion

        #region Statistics

        public abstract int GetPendingEventCount();
        public abstract int GetErrorCount();

        #endregion

        protected ILgMetricsManager() { }

        /// <summary>
        /// Creates and registers the manager only once; later calls do nothing. The HTTP manager
        /// is loaded first, since every post goes through it.
        /// </summary>
        public static void Load()
        {
            ILgHttpManager.Load();
            if (LgCoreLoader.GetCore().TryGetManager<ILgMetricsManager>() == null)
            {
                LgMetricsManagerImpementation metricsManager = new LgMetricsManagerImpementation();
                LgCoreLoader.GetCore().RegisterManager(metricsManager);
            }
        }
    }
}
