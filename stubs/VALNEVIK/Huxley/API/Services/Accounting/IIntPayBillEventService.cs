// Stand-in for the accounting engine's bill payment service.
using System.Collections.Generic;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IIntPayBillEventService
    {
        PayBillEvent GetNewItem();
        PayBillLine GetNewEventLine();
        PayBillLine GetNewOrderLine();
        void DeleteItems(List<int> ids);
    }
}
