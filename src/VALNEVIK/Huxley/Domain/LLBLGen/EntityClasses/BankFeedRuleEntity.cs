/*
 * Stores a bank feed rule as a row, owning lists of its accounts, allocations and conditions.
 * SetAllocationAmount writes each allocation's internal Amount, which the allocation's interface
 * then exposes. Callers must run it with the transaction amount before they read allocation
 * amounts.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedRuleEntity : IBankFeedRule, IRow
    {
        public int RecordId { get; set; }
        /// <summary>
        /// Id and the row key both alias RecordId, so setting any of them changes all three.
        /// </summary>
        public int Id { get => RecordId; set => RecordId = value; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public bool ApplyToAllAccounts { get; set; }
        public int? CardId { get; set; }

        /// <summary>
        /// The stored BankFeedRuleType value.
        /// </summary>
        public int RuleType { get; set; }

        /// <summary>
        /// The cast performs no range check, so a stored RuleType with no matching enum member
        /// still converts to an unnamed BankFeedRuleType value.
        /// </summary>
        public BankFeedRuleType BankFeedRuleType { get => (BankFeedRuleType)RuleType; set => RuleType = (int)value; }
        public string Memo { get; set; }
        public int? CategoryId { get; set; }
        public bool TaxablePaymentsReporting { get; set; }
        /// <summary>
        /// The lists start empty but have setters. Code that assigns null to one of them will fail
        /// in SetAllocationAmount or in the interface views below.
        /// </summary>
        public List<BankFeedRuleAccountEntity> BankFeedRuleAccounts { get; set; } = new List<BankFeedRuleAccountEntity>();
        public List<BankFeedRuleAllocationEntity> BankFeedRuleAllocations { get; set; } = new List<BankFeedRuleAllocationEntity>();
        public List<BankFeedRuleConditionEntity> BankFeedRuleConditions { get; set; } = new List<BankFeedRuleConditionEntity>();

        IEnumerable<IBankFeedRuleAccount> IBankFeedRule.BankFeedRuleAccounts => BankFeedRuleAccounts;
        IEnumerable<IBankFeedRuleCondition> IBankFeedRule.BankFeedRuleConditions => BankFeedRuleConditions;
        int IRow.RowId { get => RecordId; set => RecordId = value; }

        /// <summary>
        /// Splits an amount over the allocations by their percentages; the last allocation takes what rounding
        /// leaves, so the allocations add up to the amount.
        /// </summary>
        public void SetAllocationAmount(decimal amount)
        {
            // An empty allocation list leaves the method doing nothing. Example: amount 10 with
            // three 33.33% allocations gives 3.33, then 3.33, then 10 - 6.66 = 3.34 for the last.
            var allocated = 0m;
            foreach (var allocation in BankFeedRuleAllocations)
            {
                // The last allocation ignores its own percentage. With 50% and 30% of 10, both
                // allocations receive 5.00. The match against Last() is by reference.
                allocation.Amount = allocation == BankFeedRuleAllocations.Last()
                    ? amount - allocated
                    : decimal.Round(amount * allocation.Percentage / 100, 2);
                allocated += allocation.Amount;
            }
        }
    }
}
