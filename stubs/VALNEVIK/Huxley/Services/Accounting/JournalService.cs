// Stand-in for the accounting engine's journal service.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.Services.Accounting
{
    [RegisterProfiledType(typeof(IJournalService))]
    public class JournalService : Service, IJournalService
    {
        public JournalService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public IEnumerable<IJournalTransaction> GetTransactionsByEvent(int businessEventId)
        {
            return Ledger.Transactions(CompanyFile.Connection.Database, businessEventId);
        }
    }
}
