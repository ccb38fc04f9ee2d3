// Stand-in for the PlayFab client SDK's sign-in answer: the player's id, a session ticket and whether the account was just made.
namespace LocalPlayfab
{
    public class LoginResult
    {
        public string PlayFabId { get; set; }
        /// <summary>"&lt;PlayFabId&gt;-&lt;32 hex digits&gt;": the player id comes first.</summary>
        public string SessionTicket { get; set; }
        public bool NewlyCreated { get; set; }
    }
}
