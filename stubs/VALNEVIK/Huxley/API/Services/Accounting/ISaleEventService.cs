// Stand-in for the accounting engine's sale (invoice) service.
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ISaleEventService
    {
        ISaleEvent GetItemById(int id);
        ISaleEvent GetNewDiscount(ISaleEvent saleEvent, decimal discount);
    }
}
