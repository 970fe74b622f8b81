/*
 * Stores one condition of a bank feed rule as three values: a field code, a match code and a text
 * value.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedRuleConditionEntity : IBankFeedRuleCondition, IRow
    {
        public int RecordId { get; set; }
        public int BankFeedRuleId { get; set; }
        public int CriteriaField { get; set; }
        public int CriteriaMatch { get; set; }
        public string CriteriaValue { get; set; }

        int IRow.RowId { get => RecordId; set => RecordId = value; }
    }
}
