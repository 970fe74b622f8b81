// Stand-in for the accounting engine's purchase (bill) service.
namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IPurchaseEventService
    {
    }
}
