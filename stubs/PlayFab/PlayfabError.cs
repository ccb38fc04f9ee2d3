// Stand-in for the PlayFab client SDK's error answer: a short code and a readable message.
namespace LocalPlayfab
{
    public class PlayfabError
    {
        public string Error { get; set; }
        public string ErrorMessage { get; set; }

        public PlayfabError(string error, string errorMessage)
        {
            Error = error;
            ErrorMessage = errorMessage;
        }
    }
}
