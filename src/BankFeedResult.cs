/*
 * Wraps the outcome of a bank feed import: an optional last balance id and a per-month transaction
 * aggregator. HasAnyTransactions is false when the aggregator is null or holds no month entries.
 */
using System.Linq;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public class BankFeedResult
    {
        public BankFeedResult(long? lastBalanceId, BankTransactionAggregator bankTransactionAggregator)
        {
            Aggregator = bankTransactionAggregator;
            LastBalanceId = lastBalanceId;
        }

        public long? LastBalanceId { get; private set; }

        public BankTransactionAggregator Aggregator { get; private set; }

        public bool HasAnyTransactions { get { return Aggregator != null && Aggregator.Results.Any(); } }
    }
}
