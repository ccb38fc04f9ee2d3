// Stand-in for a post made through the Facebook SDK's share dialogs: the link or feed values, kept in memory.
using System.Collections.Generic;

namespace LocalFacebook
{
    public class SharedPost
    {
        public string PostId { get; set; }
        public string Link { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>Values of a feed or story post; empty for a link share.</summary>
        public Dictionary<string, string> Properties { get; set; }
    }
}
