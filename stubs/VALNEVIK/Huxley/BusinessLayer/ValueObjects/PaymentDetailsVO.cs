// Stand-in for the accounting engine's payment details value.
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.ValueObjects
{
    public class PaymentDetailsVO : IPaymentDetails
    {
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
