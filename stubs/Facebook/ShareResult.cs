// Stand-in for the Facebook SDK's share dialog answer: the id of the post made.
namespace LocalFacebook
{
    public class ShareResult : FacebookResult
    {
        public string PostId { get; set; }
    }
}
