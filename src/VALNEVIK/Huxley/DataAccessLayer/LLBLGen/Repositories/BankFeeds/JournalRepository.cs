/*
 * Reads and updates journal lines for bank feed reconciliation. Every read goes through
 * JournalLineLoader, so returned lines carry their journal transaction and business event, and the
 * cleared flag is saved line by line inside one write.
 */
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
            // Ids with no stored line are skipped rather than failing; a repeated id saves its
            // line again.
            context.Write(database => journalLineIds.Select(database.Find<JournalLineEntity>).Where(line => line != null).ToList().ForEach(line =>
            {
                line.Cleared = isCleared;
                database.Save(line);
            }));
        }

        public IDictionary<int, int> GetJournalLinesByBusinessEventIds(IAdapterContext context, int accountId, Tuple<int, bool>[] businessEvents)
        {
            // Ordering by id makes FirstOrDefault pick the lowest-id line when an event has
            // several on the same side of the account.
            var journalLines = JournalLineLoader.Load(context, line => line.AccountId == accountId).OrderBy(line => line.Id).ToList();
            var journalLineIds = new Dictionary<int, int>();
            foreach (var businessEvent in businessEvents)
            {
                var journalLine = journalLines.FirstOrDefault(line => line.JournalParent?.BusinessEventId == businessEvent.Item1 && line.IsCredit == businessEvent.Item2);
                if (journalLine != null)
                {
                    // A later pair with the same event id overwrites an earlier one: (7, true)
                    // then (7, false) keeps the debit line's id when one exists.
                    journalLineIds[businessEvent.Item1] = journalLine.Id;
                }
            }

            return journalLineIds;
        }

        public IEnumerable<IJournalLine> GetActiveJournalLinesWithJournalTransaction(IAdapterContext context, int accountId, int[] journalLineIds)
        {
            // Drops reversed transactions and lines whose transaction was not found.
            return JournalLineLoader.Load(context, line => line.AccountId == accountId && journalLineIds.Contains(line.Id))
                .Where(line => line.JournalParent != null && line.JournalParent.Status != BusinessEventStatus.Reversed)
                .ToList();
        }

        public IEnumerable<IJournalLine> GetReconciledJournalLines(IAdapterContext context, int[] journalLineIds)
        {
            return JournalLineLoader.Load(context, line => line.ReconciledDate != null && journalLineIds.Contains(line.Id));
        }
    }
}
