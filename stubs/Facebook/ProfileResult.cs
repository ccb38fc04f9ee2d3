// Stand-in for the Facebook SDK's profile answer.
namespace LocalFacebook
{
    public class ProfileResult : FacebookResult
    {
        public UserProfile Profile { get; set; }
    }
}
