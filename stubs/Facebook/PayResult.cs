// Stand-in for the Facebook SDK's pay dialog answer: a payment id when paid, otherwise cancelled.
namespace LocalFacebook
{
    public class PayResult : FacebookResult
    {
        public string PaymentId { get; set; }
    }
}
