// Stand-in for the accounting engine's purchases presentation service.
using System.Collections.Generic;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.Presentation.API
{
    public interface IPresentationPurchasesService
    {
        IEnumerable<IPurchaseDiscountSummary> GetPurchaseEventDiscountByIds(IEnumerable<int?> purchaseEventIds);
        IEnumerable<IPurchaseDiscountSummary> GetPurchaseOrderDiscountByIds(IEnumerable<int?> purchaseOrderIds);
    }
}
