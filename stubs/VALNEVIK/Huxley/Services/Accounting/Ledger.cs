// Stand-in for the accounting engine's posting: business event headers, event numbers and journal transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.Services.Accounting
{
    public static class Ledger
    {
        private static readonly Func<object, object> MemberwiseCopy = (Func<object, object>)Delegate.CreateDelegate(
            typeof(Func<object, object>), typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic));

        public static T Clone<T>(T item)
        {
            return (T)MemberwiseCopy(item);
        }

        /// <summary>
        /// One more than the highest numeric event number of the kind, as eight digits.
        /// </summary>
        public static string NextEventId(InMemoryDatabase database, BusinessEventOfType eventOfType)
        {
            var last = database.Rows<BusinessEventEntity>()
                .Where(header => header.EventOfType == eventOfType)
                .Select(header => int.TryParse(header.EventId, out var number) ? number : 0)
                .DefaultIfEmpty()
                .Max();
            return (last + 1).ToString("D8");
        }

        /// <summary>
        /// Writes the event's journal transaction: a line for the bank on its side and a line for each allocation on the other;
        /// a negative amount goes to the other side. On a repost the bank line keeps its id and its cleared state.
        /// </summary>
        public static void Post(InMemoryDatabase database, BusinessEventEntity header, SourceJournalType journalType, int? bankAccountId, bool bankIsCredit,
            IList<Tuple<int?, decimal>> allocations)
        {
            var transaction = database.Rows<JournalTransactionEntity>().FirstOrDefault(t => t.BusinessEventId == header.Id)
                              ?? new JournalTransactionEntity { BusinessEventId = header.Id };
            transaction.EventIdentifier = header.EventId;
            transaction.DatePosted = header.DateOccurred;
            transaction.DateOccurred = header.DateOccurred;
            transaction.JournalType = journalType;
            transaction.Status = BusinessEventStatus.Completed;
            transaction.BusinessEvent = null;
            transaction.JournalLines = new List<JournalLineEntity>();
            database.Save(transaction);

            var lines = database.Rows<JournalLineEntity>().Where(line => line.JournalTransactionId == transaction.Id).OrderBy(line => line.Id).ToList();
            var bankLine = lines.FirstOrDefault(line => line.AccountId == bankAccountId) ?? new JournalLineEntity();
            lines.Where(line => line != bankLine).ToList().ForEach(line => database.Delete<JournalLineEntity>(line.Id));

            SaveLine(database, bankLine, transaction.Id, bankAccountId, bankIsCredit, allocations.Sum(a => a.Item2));
            foreach (var allocation in allocations)
            {
                SaveLine(database, new JournalLineEntity(), transaction.Id, allocation.Item1, !bankIsCredit, allocation.Item2);
            }
        }

        /// <summary>
        /// Posts the reverse of another event's journal: each of its lines on the other side.
        /// </summary>
        public static void PostReversal(InMemoryDatabase database, BusinessEventEntity header, int reversedEventId)
        {
            foreach (var reversed in Transactions(database, reversedEventId))
            {
                var transaction = Clone(reversed);
                transaction.Id = 0;
                transaction.BusinessEventId = header.Id;
                transaction.EventIdentifier = header.EventId;
                transaction.BusinessEvent = null;
                transaction.JournalLines = new List<JournalLineEntity>();
                database.Save(transaction);
                reversed.JournalLines.ForEach(line => SaveLine(database, new JournalLineEntity(), transaction.Id, line.AccountId, !line.IsCredit, line.Amount.GetValueOrDefault()));
            }
        }

        /// <summary>
        /// The event's journal transactions with their lines.
        /// </summary>
        public static List<JournalTransactionEntity> Transactions(InMemoryDatabase database, int businessEventId)
        {
            var lines = database.Rows<JournalLineEntity>();
            return database.Rows<JournalTransactionEntity>().Where(t => t.BusinessEventId == businessEventId).Select(transaction =>
            {
                transaction.BusinessEvent = database.Find<BusinessEventEntity>(businessEventId);
                transaction.JournalLines = lines.Where(line => line.JournalTransactionId == transaction.Id).ToList();
                transaction.JournalLines.ForEach(line => line.JournalParent = transaction);
                return transaction;
            }).ToList();
        }

        /// <summary>
        /// Removes the event's header and journal transactions with their lines.
        /// </summary>
        public static void Remove(InMemoryDatabase database, int businessEventId)
        {
            foreach (var transaction in Transactions(database, businessEventId))
            {
                transaction.JournalLines.ForEach(line => database.Delete<JournalLineEntity>(line.Id));
                database.Delete<JournalTransactionEntity>(transaction.Id);
            }

            database.Delete<BusinessEventEntity>(businessEventId);
        }

        /// <summary>
        /// Lowers the balance due of the invoice or bill an amount pays.
        /// </summary>
        public static void Settle(InMemoryDatabase database, int? businessEventId, decimal amount)
        {
            var paid = database.Find<BusinessEventEntity>(businessEventId.GetValueOrDefault());
            if (paid != null)
            {
                paid.BalanceDue -= amount;
                database.Save(paid);
            }
        }

        private static void SaveLine(InMemoryDatabase database, JournalLineEntity line, int transactionId, int? accountId, bool isCredit, decimal amount)
        {
            line.JournalTransactionId = transactionId;
            line.AccountId = accountId.GetValueOrDefault();
            line.IsCredit = amount < 0 ? !isCredit : isCredit;
            line.Amount = Math.Abs(amount);
            line.JournalParent = null;
            database.Save(line);
        }
    }
}
