using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class BankFeedRuleRepository : IBankFeedRuleRepository
    {
        public IEnumerable<IBankFeedRule> GetAllRulesWithAccounts(IAdapterContext context)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IBankFeedRule> GetRuleByIdWithAccountsAllocationsConditions(IAdapterContext context, int[] ruleIds)
        {
            throw new NotImplementedException();
        }

        public IBankFeedRule GetItemByName(IAdapterContext context, string ruleName)
        {
            throw new NotImplementedException();
        }

        public bool HasReferencedToCategory(IAdapterContext context, int categoryId)
        {
            throw new NotImplementedException();
        }

        public void RemoveCategoryReferenced(IAdapterContext context, int categoryId)
        {
            throw new NotImplementedException();
        }

        public bool HasReferencedToJob(IAdapterContext context, int jobId)
        {
            throw new NotImplementedException();
        }

        public void RemoveJobReferenced(IAdapterContext context, int jobId)
        {
            throw new NotImplementedException();
        }

        public void DeleteRules(IAdapterContext context, int[] ruleIds)
        {
            throw new NotImplementedException();
        }

        public void SaveBankFeedRule(IAdapterContext context, IBankFeedRule bankFeedRule)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<BusinessEventEntity> GetBusinessEventWithRuleId(IAdapterContext context, int ruleId)
        {
            throw new NotImplementedException();
        }

        public int[] HasBankAccount(IAdapterContext context, int[] bankFeedAccountIds)
        {
            var ruleIds = context.Fetch<BankFeedRuleEntity>().Select(rule => rule.Id).ToList();
            var ruleAccountIds = context.Fetch<BankFeedRuleAccountEntity>()
                .Where(ruleAccount => ruleIds.Contains(ruleAccount.BankFeedRuleId))
                .Select(ruleAccount => ruleAccount.AccountId)
                .ToList();
            return context.Fetch<BankFeedAccountEntity>()
                .Where(account => bankFeedAccountIds.Contains(account.Id) && account.AccountId.HasValue && ruleAccountIds.Contains(account.AccountId.Value))
                .Select(account => account.Id)
                .ToArray();
        }
    }
}
