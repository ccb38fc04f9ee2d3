// Stand-in for the Facebook SDK's answer listing the user's friends who also use the app.
using System.Collections.Generic;

namespace LocalFacebook
{
    public class FriendsResult : FacebookResult
    {
        public List<UserProfile> Friends { get; set; }
    }
}
