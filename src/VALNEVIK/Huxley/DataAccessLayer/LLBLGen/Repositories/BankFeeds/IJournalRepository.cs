using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IJournalRepository
    {
        void ClearedForReconciliation(IAdapterContext context, int[] journalLineIds, bool isCleared);

        /// <summary>
        /// The account's journal line of each (business event id, is credit) pair, by business event id.
        /// </summary>
        IDictionary<int, int> GetJournalLinesByBusinessEventIds(IAdapterContext context, int accountId, Tuple<int, bool>[] businessEvents);

        IEnumerable<IJournalLine> GetActiveJournalLinesWithJournalTransaction(IAdapterContext context, int accountId, int[] journalLineIds);
        IEnumerable<IJournalLine> GetReconciledJournalLines(IAdapterContext context, int[] journalLineIds);
    }
}
