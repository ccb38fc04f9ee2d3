// Stand-in for the Facebook SDK's profile picture answer: where the picture can be loaded from (empty when the user has none).
namespace LocalFacebook
{
    public class PictureResult : FacebookResult
    {
        public string Url { get; set; }
    }
}
