// Stand-in for the accounting engine's bill payment event service.
namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IPayBillEventService
    {
    }
}
