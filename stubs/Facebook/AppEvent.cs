// Stand-in for the Facebook SDK's app event log entry: what the app reported, kept for inspection.
using System.Collections.Generic;

namespace LocalFacebook
{
    public class AppEvent
    {
        public string Name { get; set; }
        public float? ValueToSum { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }
}
