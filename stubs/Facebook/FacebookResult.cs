// Stand-in for the Facebook SDK's call result: every answer says whether it failed, was cancelled, or succeeded.
namespace LocalFacebook
{
    /// <summary>
    /// Base of every answer. Error is null on success; Cancelled is true when a dialog was
    /// dismissed without an error.
    /// </summary>
    public class FacebookResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }

        public bool Succeeded
        {
            get { return Error == null && !Cancelled; }
        }
    }
}
