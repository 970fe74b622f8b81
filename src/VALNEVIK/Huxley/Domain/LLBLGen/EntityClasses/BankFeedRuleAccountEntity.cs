/*
 * Stores one account a bank feed rule applies to.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedRuleAccountEntity : IBankFeedRuleAccount, IRow
    {
        public int RecordId { get; set; }
        public int BankFeedRuleId { get; set; }
        public int AccountId { get; set; }

        /// <summary>
        /// The row key maps to RecordId.
        /// </summary>
        int IRow.RowId { get => RecordId; set => RecordId = value; }
    }
}
