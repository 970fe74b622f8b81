// Stand-in for the accounting engine's invoice payment service.
using System.Collections.Generic;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IReceivePaymentEventService
    {
        ReceivePaymentEvent GetNewItem();
        void DeleteItems(List<int> ids);
    }
}
