// Stand-in for the Facebook SDK's user profile: id, names and picture address of a user.
namespace LocalFacebook
{
    public class UserProfile
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PictureUrl { get; set; }

        public string Name
        {
            get { return (FirstName + " " + LastName).Trim(); }
        }

        public UserProfile(string id, string firstName, string lastName, string pictureUrl = "")
        {
            Id = id;
            FirstName = firstName;
            LastName = lastName;
            PictureUrl = pictureUrl ?? string.Empty;
        }
    }
}
