// Stand-in for the accounting engine's customer card contract.
namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICustomer : ICard
    {
        object PaymentDetails { get; }
    }
}
