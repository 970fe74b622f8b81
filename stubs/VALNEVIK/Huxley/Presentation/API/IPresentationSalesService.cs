// Stand-in for the accounting engine's sales presentation service.
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.Presentation.API
{
    public interface IPresentationSalesService
    {
        ISaleDiscountSummary GetSaleEventDiscountById(int saleEventId);
    }
}
