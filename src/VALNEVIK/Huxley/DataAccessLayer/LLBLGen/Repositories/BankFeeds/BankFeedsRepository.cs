/*
 * Stores and queries bank feed events, their transactions, import records, bank feed journal lines
 * and suggestion dismissals. A transaction belongs to an event through BankFeedEventId, and an
 * event belongs to a feed account through BankFeedAccountId. Reads scoped to a ledger account
 * therefore go from the ledger account to its feed accounts, then to their events and
 * transactions, as EventsOfAccount does. Journal line reads go through JournalLineLoader with a
 * predicate. Every database write is queued through the context's Write and runs only at Commit.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class BankFeedsRepository : IBankFeedsRepository
    {
        /// <summary>
        /// Returns an unsaved event, the concrete type that AddBankFeedEventWithTransactions casts
        /// to.
        /// </summary>
        public ISAPIBankFeedEvent GetNewBankFeedEvent()
        {
            return new BankFeedEventEntity();
        }

        public ISAPIBankFeedTransaction GetNewBankFeedTransaction()
        {
            return new BankFeedTransactionEntity();
        }

        public void AddBankFeedEventWithTransactions(IAdapterContext context, IEnumerable<ISAPIBankFeedEvent> bankFeedEvents)
        {
            // The cast happens here through ToList, so an object of another type fails at call
            // time.
            var events = bankFeedEvents.Cast<BankFeedEventEntity>().ToList();
            context.Write(database => events.ForEach(bankFeedEvent =>
            {
                // Each event is saved before its transactions, which then take the event's Id as
                // read after that Save.
                database.Save(bankFeedEvent);
                bankFeedEvent.BankFeedTransactions.ForEach(transaction =>
                {
                    transaction.BankFeedEventId = bankFeedEvent.Id;
                    database.Save(transaction);
                });
            }));
        }

        public ISAPIBankFeedImportInformation GetNewBankFeedImportInformation()
        {
            return new BankFeedImportInformationEntity();
        }

        public int[] HasBankTransaction(IAdapterContext context, int[] bankFeedAccountIds, FeedTransactionStatus? status = null)
        {
            // Maps each event id to its feed account. Transactions are filtered by status, where a
            // null status matches every transaction. They are then mapped to their feed account
            // and kept once each if that account was requested. For example, asking for [3, 8]
            // when only account 3 has matching transactions gives [3]. A BankFeedEventId with no
            // event row makes the indexer throw KeyNotFoundException.
            var eventAccountIds = context.Fetch<BankFeedEventEntity>().ToDictionary(bankFeedEvent => bankFeedEvent.Id, bankFeedEvent => bankFeedEvent.BankFeedAccountId);
            return context.Fetch<BankFeedTransactionEntity>()
                .Where(transaction => status == null || transaction.FeedTransactionStatus == status)
                .Select(transaction => eventAccountIds[transaction.BankFeedEventId])
                .Where(bankFeedAccountIds.Contains)
                .Distinct()
                .ToArray();
        }

        public IEnumerable<string> GetBankFeedTransactionByTranslatorTransactionIds(IAdapterContext context, string[] translatorTransactionIds)
        {
            // Returns each stored id that equals a given id when case is ignored, in its stored
            // spelling, once per stored row.
            return context.Fetch<BankFeedTransactionEntity>()
                .Select(transaction => transaction.TranslatorTransactionId)
                .Where(id => translatorTransactionIds.Contains(id, StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        public IEnumerable<IExistingBankFeedTransaction> GetExistingBankFeedTransactions(IAdapterContext context, Tuple<string, DateTime, decimal>[] transactions, int? accountId)
        {
            // A stored transaction counts as existing if its translator id matches exactly, case
            // included. It also counts if its Date and Amount match a given date with the absolute
            // value of the given amount. So a given -25.00 matches a stored 25.00 at the same date
            // and time, but a stored -25.00 never matches on amount.
            var translatorIds = transactions.Select(transaction => transaction.Item1).ToHashSet();
            var datesAndAmounts = transactions.Select(transaction => Tuple.Create(transaction.Item2, Math.Abs(transaction.Item3))).ToHashSet();
            // A null accountId searches the events of every feed account, and each result carries
            // its event's Type.
            var eventTypes = EventsOfAccount(context, accountId).ToDictionary(bankFeedEvent => bankFeedEvent.Id, bankFeedEvent => bankFeedEvent.Type);
            return context.Fetch<BankFeedTransactionEntity>()
                .Where(transaction => eventTypes.ContainsKey(transaction.BankFeedEventId))
                .Where(transaction => translatorIds.Contains(transaction.TranslatorTransactionId) || datesAndAmounts.Contains(Tuple.Create(transaction.Date, transaction.Amount)))
                .Select(transaction => new ExistingBankFeedTransaction
                {
                    TranslatorTransactionId = transaction.TranslatorTransactionId,
                    Type = eventTypes[transaction.BankFeedEventId],
                    Date = transaction.Date,
                    Amount = transaction.Amount,
                    IsCredit = transaction.IsCredit,
                    Description = transaction.Description
                })
                .ToList<IExistingBankFeedTransaction>();
        }

        public IEnumerable<ISAPIBankFeedTransaction> GetBankFeedTransactionsInDateRange(IAdapterContext context, DateTime? fromDate, DateTime? toDate, int accountId)
        {
            var eventIds = EventsOfAccount(context, accountId).Select(bankFeedEvent => bankFeedEvent.Id).ToHashSet();
            return context.Fetch<BankFeedTransactionEntity>()
                .Where(transaction => eventIds.Contains(transaction.BankFeedEventId))
                .Where(transaction => (!fromDate.HasValue || transaction.Date >= fromDate.Value) && (!toDate.HasValue || transaction.Date <= toDate.Value))
                .ToList();
        }

        public void AddBankFeedImportInformation(IAdapterContext context, IEnumerable<ISAPIBankFeedImportInformation> importInformation)
        {
            var rows = importInformation.Cast<BankFeedImportInformationEntity>().ToList();
            context.Write(database => rows.ForEach(database.Save));
        }

        public IEnumerable<IBankFeedImportInformation> GetBankFeedImportInformationByAccountId(IAdapterContext context, int accountId)
        {
            // Import records are found through their event, so only events of feed accounts linked
            // to the ledger account count.
            var eventIds = EventsOfAccount(context, accountId).Select(bankFeedEvent => bankFeedEvent.Id).ToHashSet();
            return context.Fetch<BankFeedImportInformationEntity>().Where(information => eventIds.Contains(information.BankFeedEventId)).ToList();
        }

        public IEnumerable<IBankFeedTransactionLine> GetBankFeedImportTransactionsByBankFeedEventId(IAdapterContext context, int bankFeedEventId)
        {
            // The ledger account id is reached through the event's feed account. SingleOrDefault
            // gives the type's default when no row matches and throws when more than one does.
            var bankFeedAccountId = context.Fetch<BankFeedEventEntity>().Where(bankFeedEvent => bankFeedEvent.Id == bankFeedEventId).Select(bankFeedEvent => bankFeedEvent.BankFeedAccountId).SingleOrDefault();
            var accountId = context.Fetch<BankFeedAccountEntity>().Where(account => account.Id == bankFeedAccountId).Select(account => account.AccountId).SingleOrDefault();
            return context.Fetch<BankFeedTransactionEntity>()
                .Where(transaction => transaction.BankFeedEventId == bankFeedEventId)
                .Select(transaction => MatchTransactionRepository.ToBankTransactionLine(transaction, accountId))
                .ToList<IBankFeedTransactionLine>();
        }

        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter)
        {
            // Only the transaction ids that GetBankTransactionLines returns for the filter with
            // the Approved status select the journal lines.
            var transactionIds = new MatchTransactionRepository().GetBankTransactionLines(context, filter, FeedTransactionStatus.Approved).Select(line => line.BankFeedTransactionId).ToHashSet();
            return JournalLineLoader.LoadBankFeedJournalLines(context, link => transactionIds.Contains(link.BankFeedTransactionId));
        }

        public IEnumerable<IBankFeedJournalLine> GetApprovedBankTransactionLines(IAdapterContext context, int accountId, Tuple<int, int>[] bankTransactions)
        {
            // Each pair holds a transaction id and a business event id. Lines are first narrowed
            // by transaction id. They are then kept only if their journal line is on accountId and
            // their pair is among those given, with a missing parent counting as event 0. So a
            // line for transaction 12 under event 91 is dropped when only (12, 90) was given. A
            // line with no journal line fails the account test before its parent is read.
            return JournalLineLoader.LoadBankFeedJournalLines(context, line => bankTransactions.Any(transaction => transaction.Item1 == line.BankFeedTransactionId))
                .Where(line => line.JournalLine?.AccountId == accountId
                               && bankTransactions.Contains(Tuple.Create(line.BankFeedTransactionId, line.JournalLine.JournalParent?.BusinessEventId ?? 0)))
                .ToList();
        }

        public IEnumerable<ISAPIBankFeedTransaction> GetBankFeedTransactions(IAdapterContext context, int[] bankFeedTransactionIds)
        {
            return context.Fetch<BankFeedTransactionEntity>().Where(transaction => bankFeedTransactionIds.Contains(transaction.Id)).ToList();
        }

        public void AddBankFeedJournalLines(IAdapterContext context, IList<IBankFeedJournalLine> bankFeedJournalLines)
        {
            var lines = bankFeedJournalLines.Cast<BankFeedJournalLineEntity>().ToList();
            context.Write(database => lines.ForEach(line =>
            {
                // JournalLine is null only while Save runs and is then put back, so the caller's
                // object still carries it. An exception from Save leaves it null.
                var journalLine = line.JournalLine;
                line.JournalLine = null;
                database.Save(line);
                line.JournalLine = journalLine;
            }));
        }

        public void UpdateBankFeedTransactionLinesStatus(IAdapterContext context, int[] bankFeedTransactionIds, FeedTransactionStatus status)
        {
            // Ids with no stored transaction are skipped, and the list is built before any status
            // changes.
            context.Write(database => bankFeedTransactionIds.Select(database.Find<BankFeedTransactionEntity>).Where(transaction => transaction != null).ToList().ForEach(transaction =>
            {
                transaction.FeedTransactionStatus = status;
                database.Save(transaction);
            }));
        }

        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLinesWithJournalLineAndJournalTransaction(IAdapterContext context, int[] bankFeedJournalLineIds)
        {
            return JournalLineLoader.LoadBankFeedJournalLines(context, line => bankFeedJournalLineIds.Contains(line.Id));
        }

        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLineByJournalLineIds(IAdapterContext context, int[] journalLineIds)
        {
            return JournalLineLoader.LoadBankFeedJournalLines(context, line => journalLineIds.Contains(line.JournalLineId));
        }

        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLinesByBankFeedTransactionIds(IAdapterContext context, int[] bankFeedTransactionIds)
        {
            return JournalLineLoader.LoadBankFeedJournalLines(context, line => bankFeedTransactionIds.Contains(line.BankFeedTransactionId));
        }

        public IEnumerable<ISAPIBankFeedTransaction> GetBankFeedTransactionsOnlyWithDateByJournalLine(IAdapterContext context, int[] bankFeedTransactionIds)
        {
            // Returns the full transaction rows, as GetBankFeedTransactions does.
            return GetBankFeedTransactions(context, bankFeedTransactionIds);
        }

        public void DeleteBankFeedJournalLines(IAdapterContext context, IEnumerable<IBankFeedJournalLine> bankFeedJournalLines)
        {
            // The ids are read at call time, so the queued delete no longer depends on the line
            // objects.
            var ids = bankFeedJournalLines.Select(line => line.Id).ToList();
            context.Write(database => ids.ForEach(database.Delete<BankFeedJournalLineEntity>));
        }

        public void UpdateBankFeedTransactionNote(IAdapterContext context, int bankFeedTransactionId, string note)
        {
            // An id with no stored transaction is ignored at Commit.
            context.Write(database =>
            {
                var transaction = database.Find<BankFeedTransactionEntity>(bankFeedTransactionId);
                if (transaction != null)
                {
                    transaction.Note = note;
                    database.Save(transaction);
                }
            });
        }

        public void UpsertRecordSuggestionDismissals(IAdapterContext context, List<IBankFeedRecordSuggestionDismissalPair> dismissals)
        {
            // Repeated pairs collapse to one, and at Commit any pair already stored is left alone.
            // For example, given (5, 9) twice and (6, 9) with (6, 9) already stored, one row (5,
            // 9) is saved.
            var pairs = dismissals.Select(dismissal => Tuple.Create(dismissal.BankFeedTransactionId, dismissal.BusinessEventId)).Distinct().ToList();
            context.Write(database =>
            {
                var stored = database.Rows<RecordSuggestionDismissalEntity>().Select(dismissal => Tuple.Create(dismissal.BankFeedTransactionId, dismissal.BusinessEventId)).ToList();
                pairs.Except(stored).ToList().ForEach(pair => database.Save(new RecordSuggestionDismissalEntity { BankFeedTransactionId = pair.Item1, BusinessEventId = pair.Item2 }));
            });
        }

        public void UpsertCategorySuggestionDismissal(IAdapterContext context, IBankFeedCategorySuggestionDismissalPair dismissal)
        {
            var bankFeedTransactionId = dismissal.BankFeedTransactionId;
            var accountId = dismissal.AccountId;
            context.Write(database =>
            {
                // The existence check runs at Commit rather than at call time, and an existing
                // pair is never changed.
                if (!database.Rows<CategorySuggestionDismissalEntity>().Any(stored => stored.BankFeedTransactionId == bankFeedTransactionId && stored.AccountId == accountId))
                {
                    database.Save(new CategorySuggestionDismissalEntity { BankFeedTransactionId = bankFeedTransactionId, AccountId = accountId });
                }
            });
        }

        public IEnumerable<IBankFeedCategorySuggestionDismissalPair> GetCategorySuggestionDismissals(IAdapterContext context, List<int> bankFeedTransactionIds)
        {
            return context.Fetch<CategorySuggestionDismissalEntity>().Where(dismissal => bankFeedTransactionIds.Contains(dismissal.BankFeedTransactionId)).ToList();
        }

        public IList<IBankFeedRecordSuggestionDismissalPair> GetRecordSuggestionDismissals(IAdapterContext context, List<int> bankFeedTransactionIds)
        {
            return context.Fetch<RecordSuggestionDismissalEntity>().Where(dismissal => bankFeedTransactionIds.Contains(dismissal.BankFeedTransactionId))
                .Cast<IBankFeedRecordSuggestionDismissalPair>().ToList();
        }

        public void UpdateBankFeedJournalLineMatchingType(IAdapterContext context, int bankFeedTransactionId, int matchingType)
        {
            // Every journal line of the transaction gets the same MatchingType.
            context.Write(database => database.Rows<BankFeedJournalLineEntity>().Where(line => line.BankFeedTransactionId == bankFeedTransactionId).ToList().ForEach(line =>
            {
                line.MatchingType = matchingType;
                database.Save(line);
            }));
        }

        public bool CheckBankFeedEventIsExist(IAdapterContext context, int bankFeedEventId)
        {
            return context.Fetch<BankFeedEventEntity>().Any(bankFeedEvent => bankFeedEvent.Id == bankFeedEventId);
        }

        public IEnumerable<ISAPIBankFeedTransaction> GetBankFeedImportTransactionIdAndDateByBankFeedEventId(IAdapterContext context, int bankFeedEventId)
        {
            // Returns the full transaction rows of the event.
            return context.Fetch<BankFeedTransactionEntity>().Where(transaction => transaction.BankFeedEventId == bankFeedEventId).ToList();
        }

        public void DeleteBankFeedTransactions(IAdapterContext context, int bankFeedEventId)
        {
            // Transactions, import records and the event each have their own delete, and their
            // queued writes run in call order at Commit.
            context.Write(database => database.Rows<BankFeedTransactionEntity>().Where(transaction => transaction.BankFeedEventId == bankFeedEventId).ToList()
                .ForEach(transaction => database.Delete<BankFeedTransactionEntity>(transaction.Id)));
        }

        public void DeleteBankFeedImportInformation(IAdapterContext context, int bankFeedEventId)
        {
            context.Write(database => database.Rows<BankFeedImportInformationEntity>().Where(information => information.BankFeedEventId == bankFeedEventId).ToList()
                .ForEach(information => database.Delete<BankFeedImportInformationEntity>(information.Id)));
        }

        public void DeleteBankFeedEvent(IAdapterContext context, int bankFeedEventId)
        {
            context.Write(database => database.Delete<BankFeedEventEntity>(bankFeedEventId));
        }

        /// <summary>
        /// The events of the feed accounts linked to the ledger account, or of every feed account when none is given.
        /// </summary>
        private static IEnumerable<BankFeedEventEntity> EventsOfAccount(IAdapterContext context, int? accountId)
        {
            // A null accountId takes every feed account, linked or not. Otherwise only feed
            // accounts whose AccountId equals it are taken, so an unlinked one never matches a
            // given id.
            var bankFeedAccountIds = context.Fetch<BankFeedAccountEntity>()
                .Where(account => !accountId.HasValue || account.AccountId == accountId)
                .Select(account => account.Id)
                .ToHashSet();
            return context.Fetch<BankFeedEventEntity>().Where(bankFeedEvent => bankFeedAccountIds.Contains(bankFeedEvent.BankFeedAccountId)).ToList();
        }
    }
}
