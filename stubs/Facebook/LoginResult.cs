// Stand-in for the Facebook SDK's sign-in answer: the access token of the signed-in user.
namespace LocalFacebook
{
    public class LoginResult : FacebookResult
    {
        public AccessToken Token { get; set; }
    }
}
