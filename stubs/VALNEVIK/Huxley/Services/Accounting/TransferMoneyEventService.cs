// Stand-in for the accounting engine's transfer money service.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.Services.Accounting
{
    [RegisterProfiledType(typeof(ITransferMoneyEventService))]
    public class TransferMoneyEventService : Service, ITransferMoneyEventService
    {
        public TransferMoneyEventService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public void DeleteItems(List<int> ids)
        {
            ids.ForEach(id => Ledger.Remove(CompanyFile.Connection.Database, id));
        }
    }
}
