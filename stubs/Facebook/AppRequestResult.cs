// Stand-in for the Facebook SDK's answer to sending an app request: the request id and who it went to.
using System.Collections.Generic;

namespace LocalFacebook
{
    public class AppRequestResult : FacebookResult
    {
        public string RequestId { get; set; }
        public List<string> To { get; set; }
    }
}
