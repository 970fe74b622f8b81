// Stand-in for the accounting engine's sale (invoice) service over the company file's invoices.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.Services.Accounting
{
    [RegisterProfiledType(typeof(ISaleEventService))]
    public class SaleEventService : DocumentEventService<SaleEvent>, ISaleEventService
    {
        public SaleEventService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override BusinessEventOfType EventOfType => BusinessEventOfType.CustomerInvoice;

        ISaleEvent ISaleEventService.GetItemById(int id)
        {
            return GetItemById(id);
        }

        public ISaleEvent GetNewDiscount(ISaleEvent saleEvent, decimal discount)
        {
            return new SaleEvent { CardId = ((SaleEvent)saleEvent).CardId, DateOccurred = saleEvent.DateOccurred, Discount = discount };
        }
    }
}
