// Stand-in for the Facebook SDK's app request: a message with optional data from one user to another.
namespace LocalFacebook
{
    public class AppRequest
    {
        public string Id { get; set; }
        public string FromId { get; set; }
        public string FromName { get; set; }
        public string ToId { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
        public string Data { get; set; }
    }
}
