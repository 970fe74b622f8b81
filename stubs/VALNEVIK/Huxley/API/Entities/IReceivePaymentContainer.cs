// Stand-in for the accounting engine's receive payment container contract.
namespace VALNEVIK.Huxley.API.Entities
{
    public interface IReceivePaymentContainer
    {
    }
}
