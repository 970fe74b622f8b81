// Stand-in for the accounting engine's sales and purchases presentation services over the company file's invoices and bills.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.Presentation.API
{
    /// <summary>
    /// The company file holds no purchase orders, so none is found.
    /// </summary>
    [RegisterProfiledType(typeof(IPresentationSalesService))]
    [RegisterProfiledType(typeof(IPresentationPurchasesService))]
    public class PresentationService : Service, IPresentationSalesService, IPresentationPurchasesService
    {
        public PresentationService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public ISaleDiscountSummary GetSaleEventDiscountById(int saleEventId)
        {
            return Summaries(BusinessEventOfType.CustomerInvoice, new int?[] { saleEventId }).SingleOrDefault();
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseEventDiscountByIds(IEnumerable<int?> purchaseEventIds)
        {
            return Summaries(BusinessEventOfType.SupplierBill, purchaseEventIds);
        }

        public IEnumerable<IPurchaseDiscountSummary> GetPurchaseOrderDiscountByIds(IEnumerable<int?> purchaseOrderIds)
        {
            return new List<IPurchaseDiscountSummary>();
        }

        private List<DiscountSummary> Summaries(BusinessEventOfType eventOfType, IEnumerable<int?> ids)
        {
            return CompanyFile.Connection.Database.Rows<BusinessEventEntity>()
                .Where(header => header.EventOfType == eventOfType && ids.Contains(header.Id))
                .Select(header => new DiscountSummary { Id = header.Id, EventId = header.EventId, BalanceDue = header.BalanceDue })
                .ToList();
        }
    }
}
