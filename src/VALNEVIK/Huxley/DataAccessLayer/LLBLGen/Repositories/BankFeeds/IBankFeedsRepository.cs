using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IBankFeedsRepository
    {
        ISAPIBankFeedEvent GetNewBankFeedEvent();

        ISAPIBankFeedTransaction GetNewBankFeedTransaction();

        /// <summary>
        /// Saves the events and the transactions added to them; each event gets its id on Commit.
        /// </summary>
        void AddBankFeedEventWithTransactions(IAdapterContext context, IEnumerable<ISAPIBankFeedEvent> bankFeedEvents);

        ISAPIBankFeedImportInformation GetNewBankFeedImportInformation();

        /// <summary>
        /// The given feed accounts that hold bank transactions, in the status when one is given.
        /// </summary>
        int[] HasBankTransaction(IAdapterContext context, int[] bankFeedAccountIds, FeedTransactionStatus? status = null);

        IEnumerable<string> GetBankFeedTransactionByTranslatorTransactionIds(IAdapterContext context, string[] translatorTransactionIds);

        /// <summary>
        /// The stored transactions of the account's feed that have one of the translator ids, or one of the
        /// dates and amounts.
        /// </summary>
        IEnumerable<IExistingBankFeedTransaction> GetExistingBankFeedTransactions(IAdapterContext context, Tuple<string, DateTime, decimal>[] transactions, int? accountId);

        IEnumerable<ISAPIBankFeedTransaction> GetBankFeedTransactionsInDateRange(IAdapterContext context, DateTime? fromDate, DateTime? toDate, int accountId);
        void AddBankFeedImportInformation(IAdapterContext context, IEnumerable<ISAPIBankFeedImportInformation> importInformation);
        IEnumerable<IBankFeedImportInformation> GetBankFeedImportInformationByAccountId(IAdapterContext context, int accountId);
        IEnumerable<IBankFeedTransactionLine> GetBankFeedImportTransactionsByBankFeedEventId(IAdapterContext context, int bankFeedEventId);

        /// <summary>
        /// The approved links of the filter account's bank transactions.
        /// </summary>
        IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter);

        /// <summary>
        /// The links of the account's journal lines to each (bank transaction id, business event id) pair.
        /// </summary>
        IEnumerable<IBankFeedJournalLine> GetApprovedBankTransactionLines(IAdapterContext context, int accountId, Tuple<int, int>[] bankTransactions);

        IEnumerable<ISAPIBankFeedTransaction> GetBankFeedTransactions(IAdapterContext context, int[] bankFeedTransactionIds);
        void AddBankFeedJournalLines(IAdapterContext context, IList<IBankFeedJournalLine> bankFeedJournalLines);
        void UpdateBankFeedTransactionLinesStatus(IAdapterContext context, int[] bankFeedTransactionIds, FeedTransactionStatus status);
        IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLinesWithJournalLineAndJournalTransaction(IAdapterContext context, int[] bankFeedJournalLineIds);
        IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLineByJournalLineIds(IAdapterContext context, int[] journalLineIds);
        IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLinesByBankFeedTransactionIds(IAdapterContext context, int[] bankFeedTransactionIds);

        /// <summary>
        /// The transactions with only their ids and dates.
        /// </summary>
        IEnumerable<ISAPIBankFeedTransaction> GetBankFeedTransactionsOnlyWithDateByJournalLine(IAdapterContext context, int[] bankFeedTransactionIds);

        void DeleteBankFeedJournalLines(IAdapterContext context, IEnumerable<IBankFeedJournalLine> bankFeedJournalLines);
        void UpdateBankFeedTransactionNote(IAdapterContext context, int bankFeedTransactionId, string note);
        void UpsertRecordSuggestionDismissals(IAdapterContext context, List<IBankFeedRecordSuggestionDismissalPair> dismissals);
        void UpsertCategorySuggestionDismissal(IAdapterContext context, IBankFeedCategorySuggestionDismissalPair dismissal);
        IEnumerable<IBankFeedCategorySuggestionDismissalPair> GetCategorySuggestionDismissals(IAdapterContext context, List<int> bankFeedTransactionIds);
        IList<IBankFeedRecordSuggestionDismissalPair> GetRecordSuggestionDismissals(IAdapterContext context, List<int> bankFeedTransactionIds);
        void UpdateBankFeedJournalLineMatchingType(IAdapterContext context, int bankFeedTransactionId, int matchingType);
        bool CheckBankFeedEventIsExist(IAdapterContext context, int bankFeedEventId);
        IEnumerable<ISAPIBankFeedTransaction> GetBankFeedImportTransactionIdAndDateByBankFeedEventId(IAdapterContext context, int bankFeedEventId);
        void DeleteBankFeedTransactions(IAdapterContext context, int bankFeedEventId);
        void DeleteBankFeedImportInformation(IAdapterContext context, int bankFeedEventId);
        void DeleteBankFeedEvent(IAdapterContext context, int bankFeedEventId);
    }
}
