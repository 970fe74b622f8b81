// Stand-in for the accounting engine's purchase (bill) service over the company file's bills.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.Services.Accounting
{
    [RegisterProfiledType(typeof(IPurchaseEventService))]
    public class PurchaseEventService : DocumentEventService<PurchaseEvent>, IPurchaseEventService
    {
        public PurchaseEventService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override BusinessEventOfType EventOfType => BusinessEventOfType.SupplierBill;
    }
}
