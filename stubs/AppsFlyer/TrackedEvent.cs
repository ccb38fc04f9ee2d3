// Stand-in for an event reported to the AppsFlyer attribution SDK: its name and values, kept for inspection.
using System.Collections.Generic;

namespace LocalAppsFlyer
{
    public class TrackedEvent
    {
        public string Name { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }
}
