// Stand-in for the AppsFlyer attribution SDK entry point: it sends nothing anywhere and records every tracked event in memory.
using System.Collections.Generic;

namespace LocalAppsFlyer
{
    public static class AttributionTracker
    {
        private static readonly List<TrackedEvent> _Events = new List<TrackedEvent>();

        public static bool IsInitialized { get; private set; }
        public static string AppId { get; private set; }
        public static bool bDebugLogs { get; private set; }

        /// <summary>Every event tracked since start, oldest first.</summary>
        public static IReadOnlyList<TrackedEvent> Events
        {
            get { return _Events; }
        }

        public static void Init(string appId, string devKey, bool debugLogs)
        {
            AppId = appId;
            bDebugLogs = debugLogs;
            IsInitialized = true;
        }

        /// <summary>Events tracked before Init are recorded too.</summary>
        public static void TrackEvent(string name, Dictionary<string, string> values)
        {
            _Events.Add(new TrackedEvent
            {
                Name = name,
                Values = values != null ? new Dictionary<string, string>(values) : new Dictionary<string, string>()
            });
        }
    }
}
