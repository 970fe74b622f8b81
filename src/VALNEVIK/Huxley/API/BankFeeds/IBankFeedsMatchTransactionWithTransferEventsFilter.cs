/*
 * Filter for pairing with transfer events: a required account plus optional start and end dates.
 */
using System;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedsMatchTransactionWithTransferEventsFilter
    {
        int AccountId { get; }
        DateTime? StartDate { get; }
        DateTime? EndDate { get; }
    }
}
