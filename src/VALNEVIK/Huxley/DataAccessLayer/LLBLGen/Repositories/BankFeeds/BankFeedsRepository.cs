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
            var events = bankFeedEvents.Cast<BankFeedEventEntity>().ToList();
            context.Write(database => events.ForEach(bankFeedEvent =>
            {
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
            return context.Fetch<BankFeedTransactionEntity>()
                .Select(transaction => transaction.TranslatorTransactionId)
                .Where(id => translatorTransactionIds.Contains(id, StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        public IEnumerable<IExistingBankFeedTransaction> GetExistingBankFeedTransactions(IAdapterContext context, Tuple<string, DateTime, decimal>[] transactions, int? accountId)
        {
            var translatorIds = transactions.Select(transaction => transaction.Item1).ToHashSet();
            var datesAndAmounts = transactions.Select(transaction => Tuple.Create(transaction.Item2, transaction.Item3)).ToHashSet();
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
            var eventIds = EventsOfAccount(context, accountId).Select(bankFeedEvent => bankFeedEvent.Id).ToHashSet();
            return context.Fetch<BankFeedImportInformationEntity>().Where(information => eventIds.Contains(information.BankFeedEventId)).ToList();
        }

        public IEnumerable<IBankFeedTransactionLine> GetBankFeedImportTransactionsByBankFeedEventId(IAdapterContext context, int bankFeedEventId)
        {
            var bankFeedAccountId = context.Fetch<BankFeedEventEntity>().Where(bankFeedEvent => bankFeedEvent.Id == bankFeedEventId).Select(bankFeedEvent => bankFeedEvent.BankFeedAccountId).SingleOrDefault();
            var accountId = context.Fetch<BankFeedAccountEntity>().Where(account => account.Id == bankFeedAccountId).Select(account => account.AccountId).SingleOrDefault();
            return context.Fetch<BankFeedTransactionEntity>()
                .Where(transaction => transaction.BankFeedEventId == bankFeedEventId)
                .Select(transaction => new BankFeedTransactionLine
                {
                    BankFeedTransactionId = transaction.Id,
                    AccountId = accountId,
                    Date = transaction.Date,
                    Amount = transaction.Amount,
                    IsCredit = transaction.IsCredit,
                    Description = transaction.Description,
                    DescriptionDisplay = transaction.DescriptionDisplay
                })
                .ToList<IBankFeedTransactionLine>();
        }

        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter)
        {
            var matchTransactionRepository = new MatchTransactionRepository();
            var transactionIds = matchTransactionRepository.GetBankTransactionLines(context, filter, FeedTransactionStatus.Approved).Select(line => line.BankFeedTransactionId).ToHashSet();
            var links = context.Fetch<BankFeedJournalLineEntity>().Where(link => transactionIds.Contains(link.BankFeedTransactionId)).ToList();
            var journalLines = matchTransactionRepository.GetMatchedJournalLines(context, links.Select(link => link.JournalLineId).ToArray()).Cast<JournalLineEntity>().ToDictionary(journalLine => journalLine.Id);
            links.ForEach(link => link.JournalLine = journalLines.TryGetValue(link.JournalLineId, out var journalLine) ? journalLine : null);
            return links;
        }

        public IEnumerable<IBankFeedJournalLine> GetApprovedBankTransactionLines(IAdapterContext context, int accountId, Tuple<int, int>[] bankTransactions)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ISAPIBankFeedTransaction> GetBankFeedTransactions(IAdapterContext context, int[] bankFeedTransactionIds)
        {
            return context.Fetch<BankFeedTransactionEntity>().Where(transaction => bankFeedTransactionIds.Contains(transaction.Id)).ToList();
        }

        public void AddBankFeedJournalLines(IAdapterContext context, IList<IBankFeedJournalLine> bankFeedJournalLines)
        {
            throw new NotImplementedException();
        }

        public void UpdateBankFeedTransactionLinesStatus(IAdapterContext context, int[] bankFeedTransactionIds, FeedTransactionStatus status)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLinesWithJournalLineAndJournalTransaction(IAdapterContext context, int[] bankFeedJournalLineIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLineByJournalLineIds(IAdapterContext context, int[] journalLineIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLinesByBankFeedTransactionIds(IAdapterContext context, int[] bankFeedTransactionIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ISAPIBankFeedTransaction> GetBankFeedTransactionsOnlyWithDateByJournaline(IAdapterContext context, int[] bankFeedTransactionIds)
        {
            throw new NotImplementedException();
        }

        public void DeleteBankFeedJournalLines(IAdapterContext context, IEnumerable<IBankFeedJournalLine> bankFeedJournalLines)
        {
            throw new NotImplementedException();
        }

        public void UpdateBankFeedTransactionNote(IAdapterContext context, int bankFeedTransactionId, string note)
        {
            throw new NotImplementedException();
        }

        public void UpsertRecordSuggestionDismissals(IAdapterContext context, List<IBankFeedRecordSuggestionDismissalPair> dismissals)
        {
            throw new NotImplementedException();
        }

        public void UpsertCategorySuggestionDismissal(IAdapterContext context, IBankFeedCategorySuggestionDismissalPair dismissal)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IBankFeedCategorySuggestionDismissalPair> GetCategorySuggestionDismissals(IAdapterContext context, List<int> bankFeedTransactionIds)
        {
            throw new NotImplementedException();
        }

        public IList<IBankFeedRecordSuggestionDismissalPair> GetRecordSuggestionDismissals(IAdapterContext context, List<int> bankFeedTransactionIds)
        {
            throw new NotImplementedException();
        }

        public void UpdateBankFeedJournalLineMatchingType(IAdapterContext context, int bankFeedTransactionId, int matchingType)
        {
            throw new NotImplementedException();
        }

        public bool CheckBankFeedEventIsExist(IAdapterContext context, int bankFeedEventId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ISAPIBankFeedTransaction> GetBankFeedImportTransactionIdAndDateByBankFeedEventId(IAdapterContext context, int bankFeedEventId)
        {
            throw new NotImplementedException();
        }

        public void DeleteBankFeedTransactions(IAdapterContext context, int bankFeedEventId)
        {
            throw new NotImplementedException();
        }

        public void DeleteBankFeedImportInformation(IAdapterContext context, int bankFeedEventId)
        {
            throw new NotImplementedException();
        }

        public void DeleteBankFeedEvent(IAdapterContext context, int bankFeedEventId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The events of the feed accounts linked to the ledger account, or of every feed account when none is given.
        /// </summary>
        private static IEnumerable<BankFeedEventEntity> EventsOfAccount(IAdapterContext context, int? accountId)
        {
            var bankFeedAccountIds = context.Fetch<BankFeedAccountEntity>()
                .Where(account => !accountId.HasValue || account.AccountId == accountId)
                .Select(account => account.Id)
                .ToHashSet();
            return context.Fetch<BankFeedEventEntity>().Where(bankFeedEvent => bankFeedAccountIds.Contains(bankFeedEvent.BankFeedAccountId)).ToList();
        }
    }
}
