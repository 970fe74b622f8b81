/*
 * Reads and writes bank feed rules together with their rule accounts, allocations and conditions,
 * all keyed by BankFeedRuleId. Reads pass through WithParts, which attaches each rule's parts and
 * gives each allocation its ledger account. Saves and deletes are queued on the context and run at
 * Commit. A saved rule replaces all of its stored parts, and deleting rules also removes their
 * parts. Category references live on the rule itself and job references on its allocations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class BankFeedRuleRepository : IBankFeedRuleRepository
    {
        public IEnumerable<IBankFeedRule> GetAllRulesWithAccounts(IAdapterContext context)
        {
            return WithParts(context, context.Fetch<BankFeedRuleEntity>()).ToList();
        }

        public IEnumerable<IBankFeedRule> GetRuleByIdWithAccountsAllocationsConditions(IAdapterContext context, int[] ruleIds)
        {
            return WithParts(context, context.Fetch<BankFeedRuleEntity>().Where(rule => ruleIds.Contains(rule.Id))).ToList();
        }

        public IBankFeedRule GetItemByName(IAdapterContext context, string ruleName)
        {
            // Names are matched ordinally, ignoring case. With several matches the first in stored
            // order wins, and with none the result is null. Only that first rule gets its parts
            // attached, because the projection is lazy.
            return WithParts(context, context.Fetch<BankFeedRuleEntity>().Where(rule => string.Equals(rule.Name, ruleName, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
        }

        public bool HasReferencedToCategory(IAdapterContext context, int categoryId)
        {
            return context.Fetch<BankFeedRuleEntity>().Any(rule => rule.CategoryId == categoryId);
        }

        public void RemoveCategoryReferenced(IAdapterContext context, int categoryId)
        {
            // CategoryId is cleared on the fetched rules at once, while their Save waits for
            // Commit.
            var rules = context.Fetch<BankFeedRuleEntity>().Where(rule => rule.CategoryId == categoryId).ToList();
            rules.ForEach(rule => rule.CategoryId = null);
            context.Write(database => rules.ForEach(database.Save));
        }

        public bool HasReferencedToJob(IAdapterContext context, int jobId)
        {
            return context.Fetch<BankFeedRuleAllocationEntity>().Any(allocation => allocation.JobId == jobId);
        }

        public void RemoveJobReferenced(IAdapterContext context, int jobId)
        {
            // As with categories, JobId is cleared now and saved at Commit.
            var allocations = context.Fetch<BankFeedRuleAllocationEntity>().Where(allocation => allocation.JobId == jobId).ToList();
            allocations.ForEach(allocation => allocation.JobId = null);
            context.Write(database => allocations.ForEach(database.Save));
        }

        public void DeleteRules(IAdapterContext context, int[] ruleIds)
        {
            context.Write(database =>
            {
                // Rule rows are deleted before their parts, all within one queued write.
                ruleIds.ToList().ForEach(database.Delete<BankFeedRuleEntity>);
                DeleteParts(database, ruleIds);
            });
        }

        public void SaveBankFeedRule(IAdapterContext context, IBankFeedRule bankFeedRule)
        {
            // The cast runs at call time, so a rule of another type fails here, before anything is
            // queued.
            var rule = (BankFeedRuleEntity)bankFeedRule;
            context.Write(database =>
            {
                // The rule is saved first, and each part then takes rule.Id as read after that
                // Save. Removing the stored parts before re-saving the rule's lists makes this a
                // full replacement, so a rule stored with three conditions and saved with two ends
                // up with two.
                database.Save(rule);
                DeleteParts(database, new[] { rule.Id });
                rule.BankFeedRuleAccounts.ForEach(account =>
                {
                    account.BankFeedRuleId = rule.Id;
                    database.Save(account);
                });
                rule.BankFeedRuleAllocations.ForEach(allocation =>
                {
                    allocation.BankFeedRuleId = rule.Id;
                    database.Save(allocation);
                });
                rule.BankFeedRuleConditions.ForEach(condition =>
                {
                    condition.BankFeedRuleId = rule.Id;
                    database.Save(condition);
                });
            });
        }

        public IEnumerable<BusinessEventEntity> GetBusinessEventWithRuleId(IAdapterContext context, int ruleId)
        {
            return context.Fetch<BusinessEventEntity>().Where(businessEvent => businessEvent.BfcreationRuleId == ruleId).ToList();
        }

        public int[] HasBankAccount(IAdapterContext context, int[] bankFeedAccountIds)
        {
            // A rule account counts only if its rule still exists. Feed accounts are then matched
            // on the ledger account they link to. For example, feed account 5 linked to ledger
            // account 40 is returned when some rule account has AccountId 40, while unlinked feed
            // accounts are never returned.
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

        /// <summary>
        /// The rules with their accounts, allocations (each with its account) and conditions attached.
        /// </summary>
        internal static IEnumerable<BankFeedRuleEntity> WithParts(IAdapterContext context, IEnumerable<BankFeedRuleEntity> rules)
        {
            // The lookups and the ledger account dictionary are built when WithParts is called,
            // but parts are attached only as the result is enumerated. A rule with no parts gets
            // empty lists, because a lookup returns an empty group for a missing key.
            var accounts = context.Fetch<BankFeedRuleAccountEntity>().ToLookup(account => account.BankFeedRuleId);
            var allocations = context.Fetch<BankFeedRuleAllocationEntity>().ToLookup(allocation => allocation.BankFeedRuleId);
            var conditions = context.Fetch<BankFeedRuleConditionEntity>().ToLookup(condition => condition.BankFeedRuleId);
            var ledgerAccounts = context.Fetch<AccountEntity>().ToDictionary(account => account.Id);
            return rules.Select(rule =>
            {
                rule.BankFeedRuleAccounts = accounts[rule.Id].ToList();
                rule.BankFeedRuleAllocations = allocations[rule.Id].ToList();
                // An allocation whose AccountId has no ledger account row gets a null Account
                // rather than an error.
                rule.BankFeedRuleAllocations.ForEach(allocation => allocation.Account = ledgerAccounts.TryGetValue(allocation.AccountId, out var account) ? account : null);
                rule.BankFeedRuleConditions = conditions[rule.Id].ToList();
                return rule;
            });
        }

        private static void DeleteParts(InMemoryDatabase database, int[] ruleIds)
        {
            // Each query is made into a list before deleting, so no row is removed while Rows is
            // being enumerated.
            database.Rows<BankFeedRuleAccountEntity>().Where(account => ruleIds.Contains(account.BankFeedRuleId)).ToList().ForEach(account => database.Delete<BankFeedRuleAccountEntity>(account.RecordId));
            database.Rows<BankFeedRuleAllocationEntity>().Where(allocation => ruleIds.Contains(allocation.BankFeedRuleId)).ToList().ForEach(allocation => database.Delete<BankFeedRuleAllocationEntity>(allocation.RecordId));
            database.Rows<BankFeedRuleConditionEntity>().Where(condition => ruleIds.Contains(condition.BankFeedRuleId)).ToList().ForEach(condition => database.Delete<BankFeedRuleConditionEntity>(condition.RecordId));
        }
    }
}
