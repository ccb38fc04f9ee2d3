// Stand-in for the Fyber ad SDK's answer to showing an ad: finished, closed early, or failed.
namespace LocalFyber
{
    public class AdShowResult
    {
        public bool Finished { get; set; }
        public bool Aborted { get; set; }
        public string Error { get; set; }
    }
}
