using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public class BankFeedActionResult
    {
        public int Year { get; set; }
        public int Month { get; set; }
       
        public int UncodedDelta { get; set; }
        public int AutoCodedDelta { get; set; }
        /// <summary>
        /// Nullable, but the aggregator always starts it at zero.
        /// </summary>
        public int? TotalReceivedDelta{ get; set; }
    }

    /// <summary>
    /// Telemetry payload for bank feed auto match events
    /// </summary>
    public class BankFeedAutoMatchTelemetryPayload
    {
        /// <summary>
        /// CDF ID of the company file
        /// </summary>
        public Guid CompanyFileId { get; set; }
        /// <summary>
        /// Bank feed transaction ID
        /// </summary>
        public int BankFeedTransactionId { get; set; }
        /// <summary>
        /// Journal line ID
        /// </summary>
        public int JournalLineId { get; set; }
        /// <summary>
        /// Matching type for AR (transaction match or prepayment)
        /// </summary>
        public string MatchingType { get; set; }
        /// <summary>
        /// When the transaction was created in Huxley
        /// </summary>
        public DateTime ReceivedAt { get; set; }
    }

    public class BankfeedEventPayload
    {
        public Guid CdfId { get; set; }
        public BankFeedActionResult[] TransactionStatistics { get; set; }
        public DateTime ChangedAt { get; set; }
        public DateTime? LastDownloadedDate { get; set; }
    }


    /// <summary>
    /// Counts unmatched transactions per calendar month. Each call adds one to both the uncoded and
    /// total received counts.
    /// </summary>
    public class BankTransactionAggregator
    {
        public IEnumerable<BankFeedActionResult> Results
        {
            // A live view of the dictionary, returned in no guaranteed month order.
            get { return _bankFeedActionResults.Values; }
        }

        public void AddUnmatchedTransaction(DateTime transactionDate)
        {
            // The key is year and month, so 3 Jan and 28 Jan 2020 share one "2020-01" entry.
            var key = transactionDate.ToString("yyyy-MM");
            if (!_bankFeedActionResults.TryGetValue(key, out var result))
            {
                result = new BankFeedActionResult {UncodedDelta = 0, TotalReceivedDelta = 0 };

                _bankFeedActionResults[key] = result;
            }

            result.Year = transactionDate.Year;
            result.Month = transactionDate.Month;
            result.UncodedDelta++;
            result.TotalReceivedDelta++;
        }

        private readonly Dictionary<string, BankFeedActionResult> _bankFeedActionResults =
            new Dictionary<string, BankFeedActionResult>();
    }
}
