// Stand-in for the Fyber ad SDK's virtual currency check: how much currency was earned since the last check.
namespace LocalFyber
{
    public class CurrencyResult
    {
        public string CurrencyId { get; set; }
        public int DeltaOfCoins { get; set; }
        public string Error { get; set; }
    }
}
