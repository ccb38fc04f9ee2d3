// Stand-in for the Facebook SDK's answer listing the app requests addressed to the signed-in user.
using System.Collections.Generic;

namespace LocalFacebook
{
    public class AppRequestsResult : FacebookResult
    {
        public List<AppRequest> Requests { get; set; }
    }
}
