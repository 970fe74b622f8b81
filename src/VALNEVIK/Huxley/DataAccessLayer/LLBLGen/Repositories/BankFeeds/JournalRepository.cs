using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class JournalRepository : IJournalRepository
    {
        public void ClearedForReconciliation(IAdapterContext context, int[] journalLineIds, bool isCleared)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, int> GetJournalLinesByBusinessEventIds(IAdapterContext context, int accountId, Tuple<int, bool>[] businessEvents)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IJournalLine> GetActiveJournalLinesWithJournalTransaction(IAdapterContext context, int accountId, int[] journalLineIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IJournalLine> GetReconciledJournalLines(IAdapterContext context, int[] journalLineIds)
        {
            throw new NotImplementedException();
        }
    }
}
