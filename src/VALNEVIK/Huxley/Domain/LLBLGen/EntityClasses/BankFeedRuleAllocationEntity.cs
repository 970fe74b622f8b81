/*
 * Stores one allocation line of a bank feed rule, holding the account, optional tax and job, the
 * tax-inclusive flag and a percentage of the amount.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedRuleAllocationEntity : IBankFeedRuleAllocation, IRow
    {
        public int RecordId { get; set; }
        public int BankFeedRuleId { get; set; }
        public int AccountId { get; set; }
        public AccountEntity Account { get; set; }
        public int? TaxCodeId { get; set; }
        public int? JobId { get; set; }
        public bool TaxInclusive { get; set; }
        public decimal Percentage { get; set; }

        /// <summary>
        /// The allocation's share of the amount last given to its rule's SetAllocationAmount.
        /// </summary>
        internal decimal Amount { get; set; }

        /// <summary>
        /// Consumers of the interface can read the computed amount but cannot set it. It stays 0
        /// until the owning rule's SetAllocationAmount runs.
        /// </summary>
        decimal IBankFeedRuleAllocation.Amount => Amount;
        int IRow.RowId { get => RecordId; set => RecordId = value; }
    }
}
