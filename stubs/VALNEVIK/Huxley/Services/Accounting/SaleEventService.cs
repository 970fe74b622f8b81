// Stand-in for the accounting engine's sale (invoice) service over the company file's invoices.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.Services.Accounting
{
    [RegisterProfiledType(typeof(ISaleEventService))]
    public class SaleEventService : Service, ISaleEventService
    {
        public SaleEventService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public ISaleEvent GetItemById(int id)
        {
            var invoice = CompanyFile.Connection.Database.Find<BusinessEventEntity>(id);
            return invoice?.EventOfType != BusinessEventOfType.CustomerInvoice
                ? null
                : new SaleEvent { Id = invoice.Id, EventId = invoice.EventId, CardId = invoice.CardId, Memo = invoice.Memo, DateOccurred = invoice.DateOccurred };
        }

        public ISaleEvent GetNewDiscount(ISaleEvent saleEvent, decimal discount)
        {
            return new SaleEvent { CardId = ((SaleEvent)saleEvent).CardId, DateOccurred = saleEvent.DateOccurred, Discount = discount };
        }
    }
}
