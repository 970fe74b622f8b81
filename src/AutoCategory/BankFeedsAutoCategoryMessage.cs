/*
 * Serializable queue payload, sent through Newtonsoft.Json under camel-case names, that tells the
 * auto-category consumer which company file and which feeds to process.
 */
using System;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.AutoCategory
{
    public class BankFeedsAutoCategoryMessage
    {
        [JsonProperty("companyFileId")]
        public Guid CompanyFileId { get; set; }
        
        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }
        
        [JsonProperty("processAllHistoricalTransactions")]
        public bool ProcessAllHistoricalTransactions { get; set; }
        
        /// <summary>
        /// Defaults to an empty array, so a message built without feeds serializes as an empty
        /// list, not null.
        /// </summary>
        [JsonProperty("feedIds")]
        public string[] FeedIds { get; set; } = Array.Empty<string>();
    }
}
