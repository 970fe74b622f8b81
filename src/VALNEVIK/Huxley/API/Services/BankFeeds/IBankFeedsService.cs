/*
 * Declares the bank feed operations, grouped by what they act on. An online retrieval takes a
 * token and returns an IBankFeedRequestResult. Approval, allocation and reallocation return
 * journal lines or responses, while unapproval works either from journal line ids or from the bank
 * feed journal lines themselves. Hide, unhide and note updates act on transaction ids, and the
 * dismissal methods record, read and filter record and category suggestion dismissals. The
 * remaining members read bank feed journal lines by journal line or transaction ids and delete an
 * import by its event id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    public interface IBankFeedsService
    {
        IBankFeedRequestResult RetrieveOnlineTransactions(string token);
        IEnumerable<IBankFeedJournalLine> ApproveTransaction(int accountId, IEnumerable<IBankFeedApproveJournalLine> bankFeedApproveJournalLines, bool ignoreErrors = false);
        int[] HasBankTransactionApproved(int[] bankFeedAccountIds);
        IBankTransactionApprovalResponse ApproveBankTransaction(IBankTransactionApprovalRequest request);
        void UnapproveTransactionByJournalLineIds(int[] journalLineIds);
        void UnapproveTransaction(IEnumerable<IBankFeedJournalLine> bankFeedJournalLines);
        void HideTransactions(IEnumerable<int> bankFeedTransactionIds);
        void UnhideTransactions(IEnumerable<int> bankFeedTransactionIds);
        void UpdateBankFeedsTransactionNote(int bankFeedTransactionId, string note);
        void DismissRecordSuggestions(IEnumerable<IBankFeedRecordSuggestionDismissalPair> dismissals);
        void DismissCategorySuggestion(IBankFeedCategorySuggestionDismissalPair dismissal);
        IEnumerable<IBankFeedCategorySuggestionDismissalPair> GetCategorySuggestionDismissals(IEnumerable<int> bankFeedTransactionIds);
        IEnumerable<IBankFeedRecordSuggestionDismissalPair> FilterRecordDismissals(IEnumerable<IBankFeedRecordSuggestionDismissalPair> candidates);
        IBankFeedAllocationResponse ReallocateBankTransaction(IBankTransactionAllocationLine bankFeedTransactionLine, int businessEventId, bool shouldPersistMatchingType = false);
        IBankFeedAllocationResponse AllocateBankTransaction(IBankTransactionAllocationLine allocationLine);
        IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLineByJournalLineIds(int[] journalLineIds);
        IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLineByBankFeedTransactionIds(int[] bankFeedTransactionIds);
        void DeleteImportInformationAndTransactions(int bankFeedEventId);
    }
}
