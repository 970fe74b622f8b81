using System;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// The caller's choice of account, view and dates for matching.
    /// </summary>
    public interface IBankFeedsMatchTransactionFilter
    {
        int? AccountId { get; }
        BankFeedMatchTransactionFilterType SelectedTransactionType { get; }
        bool GetAllocatableBusinessEvents { get; }
        DateTime? StartDate { get; }
        DateTime? EndDate { get; }
    }
}
