// Stand-in for the Facebook SDK's access token: the signed-in user's id, token text, expiry and granted permissions.
using System;
using System.Collections.Generic;

namespace LocalFacebook
{
    public class AccessToken
    {
        public string UserId { get; set; }
        public string TokenString { get; set; }
        public DateTime ExpirationTime { get; set; }
        public List<string> Permissions { get; set; }

        /// <summary>Expiry as seconds since 1970-01-01 UTC, in decimal text.</summary>
        public string ExpirationSeconds
        {
            get { return ((long)(ExpirationTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(); }
        }
    }
}
