// Stand-in for the Facebook SDK's invitable friend: someone who does not play yet, known by an invite token.
namespace LocalFacebook
{
    public class InvitableFriend
    {
        /// <summary>Token that addresses an invite to this person (not a user id).</summary>
        public string Token { get; set; }
        public string Name { get; set; }
        public string PictureUrl { get; set; }

        public InvitableFriend(string token, string name, string pictureUrl = "")
        {
            Token = token;
            Name = name;
            PictureUrl = pictureUrl ?? string.Empty;
        }
    }
}
