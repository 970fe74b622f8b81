/*
 * Exposes a company file's bank feed accounts through two service interfaces. The operations are
 * reads, linking feeds to ledger accounts, merging two feed accounts, deleting, and find-or-create
 * by feed id. Each public method opens its own adapter context on the company file connection and
 * hands the data work to repositories built by the repository factory manager. Writing methods
 * also run inside a HuxleyTransactionScope and commit the context before completing the scope.
 * Validation problems are collected as ValidationResult entries and thrown together as a
 * HuxleyValidationException before the repository write call. The class also answers IValidator
 * calls, checking that a bank feed account has an AccountId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities.General;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.LiveServices.Services.API;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    [RegisterProfiledType(typeof(IBankFeedAccountService), ProductCode.Huxley, ComplianceRegion.Default)]
    [RegisterProfiledType(typeof(ISAPIBankFeedAccountService), ProductCode.Huxley, ComplianceRegion.Default)]
    [EndpointContract(typeof(IBankFeedAccountService))]
    public class BankFeedAccountService : Service, IBankFeedAccountService, ISAPIBankFeedAccountService
    {
        /// <summary>
        /// Repositories are created once in the constructor and reused by every call; each call
        /// passes in its own adapter context.
        /// </summary>
        private readonly IBankFeedAccountRepository _repository;
        private readonly IBankFeedsRepository _bankFeedsRepository;
        private readonly IBankFeedRuleRepository _bankFeedRuleRepository;
        private readonly IBankRepository _bankRepository;
        private readonly IBankFeedsHelper _bankFeedsHelper;
        private readonly IRepositoryFactoryManager _factory;

        /// <summary>
        /// Public entry point: uses the shared RepositoryFactoryManager instance and builds a
        /// BankFeedsHelper over the same company file.
        /// </summary>
        public BankFeedAccountService(ICompanyFile cf) : this(cf, RepositoryFactoryManager.Instance, new BankFeedsHelper(cf, RepositoryFactoryManager.Instance))
        {
        }

        /// <summary>
        /// Lets the factory manager and helper be supplied from outside; all four repositories come
        /// from the given manager.
        /// </summary>
        internal BankFeedAccountService(
            ICompanyFile cf,
            IRepositoryFactoryManager manager,
            IBankFeedsHelper bankFeedsHelper)
            : base(cf)
        {
            _factory = manager;
            _bankFeedsHelper = bankFeedsHelper;
            _bankRepository = manager.CreateRepository<IBankRepository>();
            _repository = manager.CreateRepository<IBankFeedAccountRepository>();
            _bankFeedsRepository = manager.CreateRepository<IBankFeedsRepository>();
            _bankFeedRuleRepository = manager.CreateRepository<IBankFeedRuleRepository>();
        }

        public ISAPIBankFeedAccount GetNewBankFeedAccount()
        {
            return _repository.GetNewBankFeedAccount();
        }

        /// <summary>
        /// Returns feed accounts together with their bank, as loaded by the repository with the
        /// context that is disposed when the method returns.
        /// </summary>
        public IEnumerable<IBankFeedAccount> GetBankFeedAccounts()
        {
            using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                return this._repository.GetBankFeedAccountWithBank(context);
            }
        }

        public IEnumerable<IBankFeedAccount> GetBankFeedAccountsByAccountIds(int[] accountIds)
        {
            using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                return this._repository.GetBankFeedAccountsByAccountIds(context, accountIds);
            }
        }

        public IEnumerable<IBankFeedAccount> GetBankFeedAccountsByTranslatorAccountIds(string[] translatorAccountIds)
        {
            using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                return this._repository.GetBankFeedAccountsByTranslatorAccountId(context, translatorAccountIds);
            }
        }

        public IEnumerable<IBankFeedAccount> GetBankFeedAccountsByBankFeedAccountIds(int[] bankFeedAccountIds)
        {
            using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                return this._repository.GetBankFeedAccountsByBankFeedAccountId(context, bankFeedAccountIds);
            }
        }

        /// <summary>
        /// Returns the repository's latest closing balance date and amount for a ledger account,
        /// shifted for display.
        /// </summary>
        public Tuple<DateTime?, decimal?> GetLatestClosingBalance(int accountId)
        {
            var accountService = this.CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
            using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                Tuple<DateTime?, decimal?> result = this._repository.GetLatestClosingBalance(context, accountId);

                // The account is looked up through IAccountService only to read its subtype, so
                // credit card balances can be reported with the opposite sign.
                if (accountService.GetItemById(accountId).SubType == SubAccountType.CreditCard)
                {
                    // The date is moved back one day and the amount negated, e.g. a stored balance
                    // of 250 comes back as -250; null parts stay null.
                    return new Tuple<DateTime?, decimal?>(result.Item1 == null ? (DateTime?)null : result.Item1.Value.AddDays(-1), result.Item2 == null ? (decimal?)null : -result.Item2);
                }

                return new Tuple<DateTime?, decimal?>(result.Item1 == null ? (DateTime?)null : result.Item1.Value.AddDays(-1), result.Item2);
            }
        }

        /// <summary>
        /// True only when at least one feed account is linked to a ledger account; an empty list
        /// gives false.
        /// </summary>
        public bool IsBankFeedsSetup()
        {
            IEnumerable<IBankFeedAccount> bankFeedAccounts = this.GetBankFeedAccounts();
            return bankFeedAccounts.Any(c => c.AccountId.HasValue);
        }

        public bool HasUnassociatedAccountWithBankTransaction()
        {
            using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                return this._repository.HasUnassociatedAccountWithBankFeedTransaction(context);
            }
        }

        /// <summary>
        /// Same repository query as GetBankFeedAccountsByTranslatorAccountIds, typed for the ISAPI
        /// interface.
        /// </summary>
        public IEnumerable<ISAPIBankFeedAccount> GetBankFeedAccountsByTranslatorAccountId(string[] translatorAccountIds)
        {
            using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                return this._repository.GetBankFeedAccountsByTranslatorAccountId(context, translatorAccountIds);
            }
        }

        public bool HasBankFeedAccount (int accountId) 
        {
            using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                return this._repository.HasBankFeedAccount(context, accountId);
            }
        }
        
        /// <summary>
        /// Saves ledger account links for the given feed accounts and returns the former account
        /// ids of links that had been auto-created and are now being changed.
        /// </summary>
        public List<int> AssociateBankFeedWithAccount(IEnumerable<IBankFeedAccount> items)
        {
            using (var scope = new HuxleyTransactionScope(this.CompanyFile.Connection as ISAPIConnection))
            {
                using (IAdapterContext context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
                {
                    // Order matters: changes are found and validated first, and auto-created flags
                    // are cleared on those same item objects before the items are handed to the
                    // repository.
                    var changedBankFeedAccounts = GetChangedBankFeedAccounts(items);
                    ValidateBankFeedAccounts(context, items, changedBankFeedAccounts);
                    var accountIdsListOfAutoCreatedAccounts = ProcessAutoCreatedAccounts(changedBankFeedAccounts);

                    _repository.AssociateBankFeedWithAccount(context, items);

                    // The context is committed before the scope completes; a throw anywhere above
                    // skips both.
                    context.Commit();
                    scope.Complete();

                    return accountIdsListOfAutoCreatedAccounts;
                }
            }
        }

        /// <summary>
        /// Keeps only items whose stored link is being removed or replaced, e.g. stored 12 now 15
        /// or stored 12 now null is kept, while stored null now 15 (a new link) is not.
        /// </summary>
        private List<IBankFeedAccount> GetChangedBankFeedAccounts(IEnumerable<IBankFeedAccount> items)
        {
            return items.Where(bankFeedAccount =>
                (bankFeedAccount.IsAccountIdChanged) &&
                (bankFeedAccount.AccountIdDbValue != null) &&
                (bankFeedAccount.AccountId == null || bankFeedAccount.AccountIdDbValue.Value != bankFeedAccount.AccountId )).ToList();
        }

        /// <summary>
        /// ToList runs the Select at once, so each matching item's IsLinkedAccountAutoCreated is
        /// set to false and its stored account id collected in the same pass.
        /// </summary>
        private List<int> ProcessAutoCreatedAccounts(IEnumerable<IBankFeedAccount> changedBankFeedAccounts)
        {
            return changedBankFeedAccounts.Where(bankFeedAccount => bankFeedAccount.IsLinkedAccountAutoCreated)
                .Select(bankFeedAccount =>
                {
                    bankFeedAccount.IsLinkedAccountAutoCreated = false;
                    return bankFeedAccount.AccountIdDbValue.Value;
                }).ToList();
        }

        /// <summary>
        /// Merges two feed accounts: the one whose TranslatorAccountId contains "IMP" and the one
        /// whose id does not.
        /// </summary>
        public void MergeBankFeedAccounts(int bankFeedAccountId1, int bankFeedAccountId2)
        {
            using (var scope = new HuxleyTransactionScope(this.CompanyFile.Connection as ISAPIConnection))
            {
                using (var context = _factory.CreateAdapterContext(this.CompanyFile.Connection))
                {
                    var validationResult = new List<IValidationResult>();

                    // Both ids are loaded in one query; the order of the two arguments does not
                    // decide which account plays which role.
                    var bankFeedAccountsToMerge = _repository.GetBankFeedAccountsByBankFeedAccountId(context, new int[] { bankFeedAccountId1, bankFeedAccountId2 })
                        .ToList();

                    var bankFeedAccountFromFeed = bankFeedAccountsToMerge
                        .Where(x => x.TranslatorAccountId.Contains("IMP"))
                        .FirstOrDefault();

                    var actualBankFeedAccount = bankFeedAccountsToMerge
                        .Where(x => !x.TranslatorAccountId.Contains("IMP"))
                        .FirstOrDefault();

                    // Fails when either role is unfilled, e.g. an id not found, or both ids
                    // containing "IMP", or neither.
                    if (actualBankFeedAccount == null || bankFeedAccountFromFeed == null)
                    {
                        validationResult.Add(new ValidationResult(ValidationCodes.BankFeedNotExist, Severity.Error)
                        {
                            Severity = Severity.Error
                        });
                    }
                    else if (this._bankFeedsRepository.HasBankTransaction(context, new[] { actualBankFeedAccount.Id }, FeedTransactionStatus.Added).IsNotEmpty())
                    {
                        // A merge is refused while the account without "IMP" still has
                        // transactions in the Added status.
                        validationResult.Add(new ValidationResult(ValidationCodes.BankFeedsMergeFailed, Severity.Error)
                        {
                            BusinessObject = actualBankFeedAccount,
                            PropertyName = "AccountId",
                            Severity = Severity.Error
                        });
                    }
                    else
                    {
                        // Only reached when no validation result was added, so the merge and the
                        // throw below never both happen.
                        _repository.MergeAccountsCreatedOnImportAndOnOnboarding(context, actualBankFeedAccount, bankFeedAccountFromFeed);
                    }

                    // Throwing here leaves the context uncommitted and the scope not completed.
                    if (validationResult.Count > 0)
                    {
                        throw new HuxleyValidationException(validationResult);
                    }

                    context.Commit();
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// Deletes the given feed accounts after checking that none has bank transactions or is
        /// used by a bank feed rule.
        /// </summary>
        public void DeleteBankFeedWithAccount(int[] bankFeedAccountIds)
        {
            using (var scope = new HuxleyTransactionScope(this.CompanyFile.Connection as ISAPIConnection))
            {
                using (var context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
                {
                    List<IValidationResult> validationResults = new List<IValidationResult>();

                    // Both checks run before throwing, so a caller can get both errors in one
                    // exception.
                    if (_bankFeedsRepository.HasBankTransaction(context, bankFeedAccountIds).Length > 0)
                    {
                        validationResults.Add(new ValidationResult(ValidationCodes.BankFeedHasUnMatchedBankTransaction, Severity.Error)
                        {
                            Severity = Severity.Error
                        });
                    }

                    if (_bankFeedRuleRepository.HasBankAccount(context, bankFeedAccountIds).Length > 0)
                    {
                        validationResults.Add(new ValidationResult(ValidationCodes.BankFeedGlobalConnectorUsedByLocalRule, Severity.Error)
                        {
                            Severity = Severity.Error
                        });
                    }

                    if (validationResults.Count > 0)
                    {
                        throw new HuxleyValidationException(validationResults);
                    }

                    // Runs only when no check failed; the context commit then precedes scope
                    // completion.
                    this._repository.DeleteBankFeedWithAccount(context, bankFeedAccountIds);
                    context.Commit();
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// Returns the feed account whose TranslatorAccountId equals the request's FeedId, creating
        /// it and its bank if needed; SingleOrDefault throws if more than one account matches.
        /// </summary>
        public IBankFeedAccount GetExistingOrCreateNewBankFeedAccount(IBankFeedAccountCreateObject bankFeedAccountCreateObject)
        {
            using (var context = AdapterContextFactory.CreateAdapterContext(this.CompanyFile.Connection))
            {
                var existingBankFeedAccount = this._repository.GetBankFeedAccountsByTranslatorAccountId(context, new[] { bankFeedAccountCreateObject.FeedId })
                    .SingleOrDefault();
                if (existingBankFeedAccount != null)
                {
                    return existingBankFeedAccount;
                }

                // A name of only spaces is rejected after trimming, e.g. "  " fails with
                // BankFeedsInstitutionNameRequired.
                if(string.IsNullOrEmpty (bankFeedAccountCreateObject.InstitutionName.Trim()))
                {
                    throw new HuxleyValidationException(new List<IValidationResult> { new ValidationResult(ValidationCodes.BankFeedsInstitutionNameRequired, Severity.Error) { BusinessObject = bankFeedAccountCreateObject.InstitutionName, PropertyName = "InstitutionName", Severity = Severity.Error } });
                }

                // This may add and commit a bank on the same context before the feed account
                // itself is added.
                var bank = this.GetExistingOrCreateNewBank(context, bankFeedAccountCreateObject.InstitutionName);

                var bankFeedAccount = this._bankFeedsHelper.ToNewBankFeedAccount(bank, bankFeedAccountCreateObject);
                _repository.AddBankFeedAccount(context, bankFeedAccount);
                context.Commit();

                // The account is read back after the commit so the caller gets the stored entity
                // rather than the helper-built object.
                existingBankFeedAccount = this._repository.GetBankFeedAccountsByTranslatorAccountId(context, new[] { bankFeedAccountCreateObject.FeedId })
                    .SingleOrDefault();

                return existingBankFeedAccount;
            }
        }

        /// <summary>
        /// Looks up a bank by its exact institution name and adds one if none exists; the first
        /// match is used when several share the name.
        /// </summary>
        private ISAPIBank GetExistingOrCreateNewBank(IAdapterContext context, string institutionName)
        {
            var existingBank = this._bankRepository.GetBankByName(context, new[] { institutionName }).FirstOrDefault();
            if (existingBank != null)
            {
                return existingBank;
            }

            var bank = this._bankFeedsHelper.ToBank(institutionName);
            this._bankRepository.AddBank(context, bank);
            context.Commit();

            // Re-reads by name after the commit so the returned bank is the stored one.
            return this._bankRepository.GetBankByName(context, new[] { institutionName }).FirstOrDefault();
        }

        /// <summary>
        /// Throws one BankFeedsMergeFailed result per changed feed account that still has Added
        /// transactions; nothing is thrown when none do.
        /// </summary>
        private void ValidateBankFeedAccounts(IAdapterContext context, IEnumerable<IBankFeedAccount> items, IEnumerable<IBankFeedAccount> changedBankFeedAccounts)
        {
            var hasBankTransactionIds = this._bankFeedsRepository.HasBankTransaction(context, changedBankFeedAccounts.Select(a => a.Id).ToArray(), FeedTransactionStatus.Added);

            var result = new List<IValidationResult>();
            foreach (var id in hasBankTransactionIds)
            {
                // Each id from the repository must match exactly one item; Single throws
                // otherwise.
                var validationItem = items.Single(a => a.Id == id);
                var validationResult = new ValidationResult(ValidationCodes.BankFeedsMergeFailed, Severity.Error)
                {
                    BusinessObject = validationItem,
                    PropertyName = "AccountId",
                    Severity = Severity.Error
                };
                result.Add(validationResult);
            }

            if (result.Any())
            {
                throw new HuxleyValidationException(result);
            }
        }

        #region IValidator Methods

        /// <summary>
        /// Requires AccountId to be set; returns null when the item passes.
        /// </summary>
        private static IValidationResult ValidateAccountCode(IBankFeedAccount item)
        {
            if (item.AccountId == null)
            {
                return new ValidationResult(ValidationCodes.AccountIdRequired, Severity.Error)
                {
                    BusinessObject = item,
                    PropertyName = "AccountId",
                    Severity = Severity.Error
                };
            }

            return null;
        }

        /// <summary>
        /// Returns null for anything that is not an IBankFeedAccount, otherwise a list that is
        /// empty when the item is valid.
        /// </summary>
        IEnumerable<IValidationResult> IValidator.Validate(object entity)
        {
            var item = entity as IBankFeedAccount;
            if (item == null)
            {
                return null;
            }

            List<IValidationResult> validationResult = new List<IValidationResult>();

            IValidationResult result = ValidateAccountCode(item);
            if (result != null)
            {
                validationResult.Add(result);
            }

            return validationResult;
        }

        IEnumerable<IValidationResult> IValidator.Validate(object entity, string propertyName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Describes rules only when the given type is IBankFeedAccount or a type it can be
        /// assigned to; other types get an empty list.
        /// </summary>
        IEnumerable<IBusinessRuleDescriptor> IValidator.GetValidationRules(Type type)
        {
            var rules = new List<IBusinessRuleDescriptor>();
            if (type.IsAssignableFrom(typeof(IBankFeedAccount)))
            {
                var businessRules = this.GetBusinessRules(type);
                rules.AddRange(businessRules.Select(rule => new BusinessRuleDescriptor(type, rule)));
            }

            return rules;
        }

        IEnumerable<IValidationResult> IValidator.Validate(object entity, IEnumerable<string> propertyNames)
        {
            throw new NotImplementedException();
        }

        private IEnumerable<IBusinessRule> GetBusinessRules(Type type)
        {
            var rules = new List<IBusinessRule>();
            if (type.IsAssignableFrom(typeof(IBankFeedAccount)))
            {
                // A warning-level StringMaxLength rule on AccountId, carrying the message text
                // shown here.
                var accountIdMaxLengthRule = new BusinessRule(CommonBusinessRules.StringMaxLength, Severity.Warning, "AccountId", "The account is usually a bank account.");
                rules.Add(accountIdMaxLengthRule);
            }

            return rules;
        }
        #endregion
    }
}
