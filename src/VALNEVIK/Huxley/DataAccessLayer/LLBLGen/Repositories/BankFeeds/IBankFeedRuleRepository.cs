using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IBankFeedRuleRepository
    {
        IEnumerable<IBankFeedRule> GetAllRulesWithAccounts(IAdapterContext context);
        IEnumerable<IBankFeedRule> GetRuleByIdWithAccountsAllocationsConditions(IAdapterContext context, int[] ruleIds);
        IBankFeedRule GetItemByName(IAdapterContext context, string ruleName);
        bool HasReferencedToCategory(IAdapterContext context, int categoryId);
        void RemoveCategoryReferenced(IAdapterContext context, int categoryId);
        bool HasReferencedToJob(IAdapterContext context, int jobId);
        void RemoveJobReferenced(IAdapterContext context, int jobId);
        void DeleteRules(IAdapterContext context, int[] ruleIds);

        /// <summary>
        /// Inserts a new rule, writing its id back, or replaces a stored rule with its accounts, allocations and
        /// conditions.
        /// </summary>
        void SaveBankFeedRule(IAdapterContext context, IBankFeedRule bankFeedRule);

        /// <summary>
        /// The business events that the rule created.
        /// </summary>
        IEnumerable<BusinessEventEntity> GetBusinessEventWithRuleId(IAdapterContext context, int ruleId);

        /// <summary>
        /// The bank feed accounts whose linked accounts a rule applies to.
        /// </summary>
        int[] HasBankAccount(IAdapterContext context, int[] bankFeedAccountIds);
    }
}
