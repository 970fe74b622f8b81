// Stand-in for the accounting engine's pay bill container contract.
namespace VALNEVIK.Huxley.API.Entities
{
    public interface IPayBillContainer
    {
    }
}
