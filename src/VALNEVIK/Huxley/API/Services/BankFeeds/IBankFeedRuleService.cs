/*
 * Declares the rule operations: lookups of rules with their parts by all, by ids or by name,
 * checks for and removal of references to a category or a job, deletion with or without validation
 * results, a delete-validation pass, and a save that returns an int.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    public interface IBankFeedRuleService
    {
        IEnumerable<IBankFeedRule> GetAllRulesWithAccounts();
        IEnumerable<IBankFeedRule> GetRuleByIdWithAccountsAllocationsConditions(int[] ruleIds);
        IBankFeedRule GetItemByName(string ruleName);
        bool HasReferencedToCategory(int categoryId);
        void RemoveCategoryReferenced(int categoryId);
        bool HasReferencedToJob(int jobId);
        void RemoveJobReferenced(int jobId);
        bool DeleteItem(int itemId, out IEnumerable<IValidationResult> validationResults);
        void DeleteItem(int itemId);
        IEnumerable<IValidationResult> PerformDeleteValidation(IBankFeedRule rule);
        int SaveChanges(IBankFeedRule bankFeedRule);
    }
}
