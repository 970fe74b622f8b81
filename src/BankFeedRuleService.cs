/*
 * Reads, deletes and saves bank feed rules for the current company file, handing every data
 * operation to a bank feed rule repository obtained from a factory manager at construction. Each
 * method that calls the repository opens its own adapter context on CompanyFile.Connection and
 * disposes it before returning. Methods that change data also wrap the work in a transaction scope
 * and call Commit on the context before Complete on the scope. Deletion goes through
 * PerformDeleteValidation, which rejects a missing rule and warns about a rule referenced by
 * business events. Saving runs ValidateAggregate first.
 */
namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.BankFeeds;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Services.BankFeeds;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
    using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
    using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
    using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
    using VALNEVIK.Huxley.LiveServices.Services.API;
    using VALNEVIK.Huxley.Services.API.Core;
    using VALNEVIK.Huxley.Services.Validation;
    using VALNEVIK.Huxley.ValidationFramework;

    [EndpointContract(typeof(IBankFeedRuleService))]
    [RegisterProfiledType(typeof(IBankFeedRuleService), ProductCode.Standard, ComplianceRegion.Global)]
    public class BankFeedRuleService : ValidationService, ISAPIBankFeedRuleService
    {
        private readonly IBankFeedRuleRepository _repository;

        /// <summary>
        /// Uses the shared RepositoryFactoryManager.Instance; the internal overload below lets
        /// another manager supply the repository instead.
        /// </summary>
        public BankFeedRuleService(ICompanyFile cf)
            : this(cf, RepositoryFactoryManager.Instance)
        {
        }

        internal BankFeedRuleService(
            ICompanyFile cf, IRepositoryFactoryManager manager)
            : base(cf)
        {
            _repository = manager.CreateRepository<IBankFeedRuleRepository>();
        }

        public IEnumerable<IBankFeedRule> GetAllRulesWithAccounts()
        {
            using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
            {
                return _repository.GetAllRulesWithAccounts(adapterContext);
            }
        }

        public IEnumerable<IBankFeedRule> GetRuleByIdWithAccountsAllocationsConditions(int[] ruleIds)
        {
            using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
            {
                return _repository.GetRuleByIdWithAccountsAllocationsConditions(adapterContext, ruleIds);
            }
        }

        public IBankFeedRule GetItemByName(string ruleName)
        {
            using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
            {
                return _repository.GetItemByName(adapterContext, ruleName);
            }
        }

        public bool HasReferencedToCategory(int categoryId)
        {
            using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
            {
                return _repository.HasReferencedToCategory(adapterContext, categoryId);
            }
        }

        public void RemoveCategoryReferenced(int categoryId)
        {
            // The scope is opened before the adapter context so the context's work runs inside it;
            // Complete is reached only if the repository call and Commit both finish without
            // throwing.
            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
                {
                    _repository.RemoveCategoryReferenced(adapterContext, categoryId);
                    adapterContext.Commit();
                    scope.Complete();
                }
            }
        }

        public bool HasReferencedToJob(int jobId)
        {
            using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
            {
                return _repository.HasReferencedToJob(adapterContext, jobId);
            }
        }

        public void RemoveJobReferenced(int jobId)
        {
            // Same scope, context, commit and complete order as RemoveCategoryReferenced, applied
            // to job references.
            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
                {
                    _repository.RemoveJobReferenced(adapterContext, jobId);
                    adapterContext.Commit();
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Returns true only when the rule was deleted. A missing id makes ElementAtOrDefault(0)
        /// yield null, which PerformDeleteValidation turns into a thrown error. Any warning stops
        /// the delete and returns false with the warnings in validationResults. For example, a rule
        /// referenced by one business event gives one BankFeedRuleInUse warning and a false result.
        /// DeleteItem(int) can then remove it, because that overload does no validation.
        /// </summary>
        public bool DeleteItem(int itemId, out IEnumerable<IValidationResult> validationResults)
        {
            using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
            {
                var bankFeedRules = _repository.GetRuleByIdWithAccountsAllocationsConditions(adapterContext, new[] { itemId });
                // ToArray fixes the results once, so the two Any checks below inspect the same
                // items.
                validationResults = PerformDeleteValidation(bankFeedRules.ElementAtOrDefault(0)).ToArray();
                if (validationResults.Any(x => x.Severity == Severity.Error))
                {
                    throw new HuxleyValidationException(validationResults);
                }
                if (validationResults.Any())
                {
                    return false;
                }
                // Runs while the lookup context is still open, so the delete uses a second context
                // inside its own transaction scope.
                DeleteItem(itemId);
                return true;
            }
        }

        public void DeleteItem(int itemId)
        {
            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
                {
                    // DeleteRules takes an array, so the single id is wrapped in a one-element
                    // array.
                    _repository.DeleteRules(adapterContext, new[] { itemId });
                    adapterContext.Commit();
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// A null rule is thrown as an ObjectDoesntExist error rather than returned. The returned
        /// list therefore holds at most one item, the in-use warning. An empty list means nothing
        /// blocks deletion.
        /// </summary>
        public IEnumerable<IValidationResult> PerformDeleteValidation(IBankFeedRule rule)
        {
            if (rule == null)
            {
                throw new HuxleyValidationException(
                    new ValidationResult
                    {
                        BusinessObject = rule,
                        Code = ValidationCodes.ObjectDoesntExist,
                        Severity = Severity.Error
                    });
            }

            var validationResults = new List<IValidationResult>();

            // This opens a separate adapter context through RuleUsedInTransactions, apart from any
            // context the caller holds.
            if (RuleUsedInTransactions(rule.Id)) 
            {
                IValidationResult ruleInUseWarning = new ValidationResult
                {
                    BusinessObject = rule,
                    Code = ValidationCodes.BankFeedRuleInUse,
                    Severity = Severity.Warning
                };

                validationResults.Add(ruleInUseWarning);
            }
            return validationResults;
        }

        public int SaveChanges(IBankFeedRule bankFeedRule)
        {
            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
                {
                    // Validation runs inside the scope before any write. Error results throw
                    // before SaveBankFeedRule is called, while warnings are ignored and the save
                    // goes ahead.
                    var validationResults = ValidateAggregate(bankFeedRule);
                    if (validationResults.Any(x => x.Severity == Severity.Error))
                    {
                        throw new HuxleyValidationException(validationResults);
                    }
                    _repository.SaveBankFeedRule(adapterContext, bankFeedRule);
                    adapterContext.Commit();
                    scope.Complete();
                }
            }
            // The id is read from the passed object after the scope is disposed, so the result is
            // whatever value SaveBankFeedRule left on it.
            return bankFeedRule.Id;
        }

        private bool RuleUsedInTransactions(int ruleId)
        {
            using (var adapterContext = AdapterContextFactory.CreateAdapterContext(CompanyFile.Connection))
            {
                // True when at least one business event references the rule id; Any stops at the
                // first one found.
                return _repository.GetBusinessEventWithRuleId(adapterContext, ruleId).Any();
            }
        }
    }
}
