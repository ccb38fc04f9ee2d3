// Stand-in for the Facebook SDK's answer listing friends who can be invited to the app.
using System.Collections.Generic;

namespace LocalFacebook
{
    public class InvitableFriendsResult : FacebookResult
    {
        public List<InvitableFriend> Friends { get; set; }
    }
}
