// Stand-in for the accounting engine's payment details contract.
namespace VALNEVIK.Huxley.API.ValueObjects
{
    public interface IPaymentDetails
    {
    }
}
