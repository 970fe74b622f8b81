/*
 * A bank feed rule with its name, active flag, rule type and optional card. It also records
 * whether it covers every account, and lists its accounts and conditions.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedRule
    {
        int Id { get; }
        string Name { get; }
        bool IsActive { get; }
        bool ApplyToAllAccounts { get; }
        int? CardId { get; }
        BankFeedRuleType BankFeedRuleType { get; }
        IEnumerable<IBankFeedRuleAccount> BankFeedRuleAccounts { get; }
        IEnumerable<IBankFeedRuleCondition> BankFeedRuleConditions { get; }
    }
}
