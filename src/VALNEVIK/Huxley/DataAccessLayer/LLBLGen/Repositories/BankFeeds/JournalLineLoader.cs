/*
 * Joins in memory: each fetch reads a whole table through the context, filters rows with a
 * delegate and links them by id through dictionaries. LoadBankFeedJournalLines builds on Load, so
 * each link it returns reaches its journal line, that line's transaction and the transaction's
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    /// <summary>
    /// Reads journal lines, and bank feed journal lines with their journal line, together with the journal transaction
    /// and its business event, as the ORM prefetches them.
    /// </summary>
    internal static class JournalLineLoader
    {
        public static List<JournalLineEntity> Load(IAdapterContext context, Func<JournalLineEntity, bool> predicate)
        {
            var journalLines = context.Fetch<JournalLineEntity>().Where(predicate).ToList();
            var transactionIds = journalLines.Select(line => line.JournalTransactionId).ToHashSet();
            var businessEvents = context.Fetch<BusinessEventEntity>().ToDictionary(businessEvent => businessEvent.Id);
            var transactions = context.Fetch<JournalTransactionEntity>().Where(transaction => transactionIds.Contains(transaction.Id)).ToDictionary(transaction => transaction.Id);
            foreach (var transaction in transactions.Values)
            {
                // Each transaction gets a fresh empty JournalLines list; the loaded lines are not
                // added to it, only linked back through JournalParent.
                transaction.JournalLines = new List<JournalLineEntity>();
                // A missing BusinessEventId becomes 0 through GetValueOrDefault, so the lookup
                // gives null unless an event has id 0.
                transaction.BusinessEvent = businessEvents.TryGetValue(transaction.BusinessEventId.GetValueOrDefault(), out var businessEvent) ? businessEvent : null;
            }

            // Lines whose transaction is not found keep a null JournalParent, which
            // GetActiveJournalLinesWithJournalTransaction then drops.
            journalLines.ForEach(line => line.JournalParent = transactions.TryGetValue(line.JournalTransactionId, out var transaction) ? transaction : null);
            return journalLines;
        }

        public static List<IBankFeedJournalLine> LoadBankFeedJournalLines(IAdapterContext context, Func<BankFeedJournalLineEntity, bool> predicate)
        {
            var bankFeedJournalLines = context.Fetch<BankFeedJournalLineEntity>().Where(predicate).ToList();
            var journalLineIds = bankFeedJournalLines.Select(line => line.JournalLineId).ToHashSet();
            // Going through Load gives each line its transaction and business event before it is
            // attached to the link.
            var journalLines = Load(context, line => journalLineIds.Contains(line.Id)).ToDictionary(line => line.Id);
            bankFeedJournalLines.ForEach(line => line.JournalLine = journalLines.TryGetValue(line.JournalLineId, out var journalLine) ? journalLine : null);
            return bankFeedJournalLines.Cast<IBankFeedJournalLine>().ToList();
        }
    }
}
