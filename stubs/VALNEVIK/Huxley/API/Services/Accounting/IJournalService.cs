// Stand-in for the accounting engine's journal service.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IJournalService
    {
        IEnumerable<IJournalTransaction> GetTransactionsByEvent(int businessEventId);
    }
}
