/*
 * Builds statistics events that record how one bank feed transaction, or one download, changes
 * monthly counts of uncoded and auto-coded transactions. Each public method fills a
 * BankfeedEventPayload with deltas bucketed by year and month and hands it to the private Create.
 * Create wraps the payload with the fixed event type, the trigger marker, a partition key from the
 * cdf id, a fresh event id and the send time. Approve and unapprove, and hide and unhide, are
 * mirror pairs whose deltas cancel when applied one after the other.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.Utilities.EventEmitter;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    /// <summary>
    /// Creates bank feed transaction statistics events.
    /// </summary>
    public static class TransactionEventFactory
    {
        /// <summary>
        /// Every event from this class carries this type and the trigger marker below, both set in
        /// Create.
        /// </summary>
        public const string TransactionDetailsEventType = "arl-transaction-details";
        public const string TriggeredByArl = "ARL";

        /// <summary>
        /// Approving takes the transaction out of the uncoded count and counts it as auto-coded
        /// only when a rule was applied: ruleApplied true gives AutoCodedDelta 1 and UncodedDelta
        /// -1, false gives 0 and -1.
        /// </summary>
        public static IEvent<BankfeedEventPayload> CreateTransactionApproveEvent(Guid cdfId, DateTime transactionDateTime, bool ruleApplied)
        {
            return Create(cdfId, new BankfeedEventPayload
            {
                CdfId = cdfId,
                TransactionStatistics = new[]
                {
                    new BankFeedActionResult
                    {
                        // The bucket is the transaction's own year and month, not the time the
                        // event is raised.
                        Year = transactionDateTime.Year,
                        Month = transactionDateTime.Month,
                        AutoCodedDelta = ruleApplied ? 1 : 0,
                        UncodedDelta = -1
                    }
                },
                ChangedAt = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Exact inverse of approve, so an approve followed by an unapprove with the same
        /// ruleApplied nets to zero in both counts.
        /// </summary>
        public static IEvent<BankfeedEventPayload> CreateTransactionUnapproveEvent(Guid cdfId, DateTime transactionDateTime, bool ruleApplied)
        {
            return Create(cdfId, new BankfeedEventPayload
            {
                CdfId = cdfId,
                TransactionStatistics = new[]
                {
                    new BankFeedActionResult
                    {
                        Year = transactionDateTime.Year,
                        Month = transactionDateTime.Month,
                        AutoCodedDelta = ruleApplied ? -1 : 0,
                        UncodedDelta = 1
                    }
                },
                ChangedAt = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Sends the aggregator's accumulated per-month results as they stand, copied into an
        /// array; both ChangedAt and LastDownloadedDate take the current UTC time.
        /// </summary>
        public static IEvent<BankfeedEventPayload> CreateUncodedTransactionsEvent(
            Guid cdfId,
            BankTransactionAggregator bankTransactionAggregator)
        {
            return Create(cdfId, new BankfeedEventPayload
            {
                CdfId = cdfId,
                TransactionStatistics = bankTransactionAggregator.Results.ToArray(),
                ChangedAt = DateTime.UtcNow,
                LastDownloadedDate = DateTime.UtcNow
            });
        }

        /// <summary>
        /// A new Guid is drawn per call, so two events with equal payloads still get distinct
        /// EventIds; keying the partition by the cdf id string groups all events of one feed
        /// together.
        /// </summary>
        private static IEvent<BankfeedEventPayload> Create(Guid cdfId, BankfeedEventPayload payload)
        {
            return new EventDetails<BankfeedEventPayload>
            {
                Type = TransactionDetailsEventType,
                TriggeredBy = TriggeredByArl,
                PartitionKey = cdfId.ToString(),
                Payload = payload,
                EventId = Guid.NewGuid().ToString(),
                SentAt = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Hiding removes the transaction from the uncoded count and leaves the auto-coded and
        /// total-received counts unchanged; unhide below adds it back.
        /// </summary>
        public static IEvent<BankfeedEventPayload> CreateTransactionHideEvent(Guid cdfId, DateTime transactionDateTime)
        {
            return Create(cdfId, new BankfeedEventPayload
            {
                CdfId = cdfId,
                TransactionStatistics = new[]
                {
                    new BankFeedActionResult
                    {
                        Year = transactionDateTime.Year,
                        Month = transactionDateTime.Month,
                        AutoCodedDelta = 0,
                        UncodedDelta = -1,
                        TotalReceivedDelta = 0
                    }
                },
                ChangedAt = DateTime.UtcNow
            });
        }

        public static IEvent<BankfeedEventPayload> CreateTransactionUnHideEvent(Guid cdfId, DateTime transactionDateTime)
        {
            return Create(cdfId, new BankfeedEventPayload
            {
                CdfId = cdfId,
                TransactionStatistics = new[]
                {
                    new BankFeedActionResult
                    {
                        Year = transactionDateTime.Year,
                        Month = transactionDateTime.Month,
                        AutoCodedDelta = 0,
                        UncodedDelta = 1,
                        TotalReceivedDelta = 0
                    }
                },
                ChangedAt = DateTime.UtcNow
            });
        }
    }
}
