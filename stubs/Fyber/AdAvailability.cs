// Stand-in for the Fyber ad SDK's answer to an ad request: whether an ad was filled, or why the request failed.
namespace LocalFyber
{
    public class AdAvailability
    {
        public bool Available { get; set; }
        /// <summary>Null unless the request failed; a request with no ad to give is not an error.</summary>
        public string Error { get; set; }
    }
}
