/*
 * Builds bank, bank feed account, feed event and feed transaction records from blank entities
 * supplied by repositories, fills them from import or create objects, and filters incoming import
 * transactions against ones already stored. The records depend on each other in order: an account
 * needs a bank whose Id is no longer new, and an event needs an account whose Id is no longer new,
 * so each parent must be saved before the child is built. Transactions are first reduced to one
 * per TransactionId, then compared with existing rows so that only unseen ones remain.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public class BankFeedsHelper : IBankFeedsHelper
    {
        private readonly ICompanyFile _companyFile;
        private readonly IRepositoryFactoryManager _factory;

        public BankFeedsHelper(ICompanyFile companyFile, IRepositoryFactoryManager factory)
        {
            _companyFile = companyFile;
            _factory = factory;
        }

        public ISAPIBank ToBank(string institutionName)
        {
            // The bank starts from the repository's blank entity, named after the institution,
            // active, and with an empty Code.
            var result = _factory.CreateRepository<IBankRepository>().GetNewBank();
            result.Name = institutionName;
            result.IsActive = true;
            result.Code = string.Empty;
            return result;
        }

        public ISAPIBankFeedAccount ToNewBankFeedAccount(ISAPIBank bank, IBankFeedImportObject bankFeedImportObject)
        {
            // IdExtension.IsNew rejects a bank that has not been saved yet, so a bank from ToBank
            // must be persisted before an account can reference it; otherwise an ArgumentException
            // is thrown.
            if (bank == null || IdExtension.IsNew(bank.Id))
                throw new ArgumentException("Bank.Id required for BankFeedAccount reference");

            var bankFeedAccount = _factory.CreateRepository<IBankFeedAccountRepository>().GetNewBankFeedAccount();

            bankFeedAccount.BankId = bank.Id;
            bankFeedAccount.BankAccountName = bankFeedImportObject.Account.Name;
            bankFeedAccount.BankAccountNumber = bankFeedImportObject.Account.Number;
            bankFeedAccount.BankAccountType = bankFeedImportObject.Account.Type;
            bankFeedAccount.BankNumber = bankFeedImportObject.Account.BSB;
            bankFeedAccount.BankCurrencyCode = bankFeedImportObject.Account.Currency;
            bankFeedAccount.CountryCode = bankFeedImportObject.Account.Country;
            bankFeedAccount.TranslatorAccountId = bankFeedImportObject.FeedId;
            // Every new account starts ACTIVE, stamped with the service date from
            // DateUtility.TodayForServices, and not partially held.
            bankFeedAccount.RegistrationStatus = "ACTIVE";
            bankFeedAccount.RegistrationStatusLastUpdate = DateUtility.TodayForServices();
            bankFeedAccount.BankAccountFieldPartiallyHeld = false;

            return bankFeedAccount;
        }
        
        /// <summary>
        /// Same mapping as the import overload, fed from a create object; this overload also copies
        /// IsLinkedAccountAutoCreated, which the import overload leaves as the blank entity has it.
        /// </summary>
        public ISAPIBankFeedAccount ToNewBankFeedAccount(ISAPIBank bank, IBankFeedAccountCreateObject bankFeedAccountCreateObject)
        {
            if (bank == null || IdExtension.IsNew(bank.Id))
                throw new ArgumentException("Bank.Id required for BankFeedAccount reference");

            var bankFeedAccount = _factory.CreateRepository<IBankFeedAccountRepository>().GetNewBankFeedAccount();

            bankFeedAccount.BankId = bank.Id;
            bankFeedAccount.BankAccountName = bankFeedAccountCreateObject.Name;
            bankFeedAccount.BankAccountNumber = bankFeedAccountCreateObject.Number;
            bankFeedAccount.BankAccountType = bankFeedAccountCreateObject.Type;
            bankFeedAccount.BankNumber = bankFeedAccountCreateObject.BSB;
            bankFeedAccount.BankCurrencyCode = bankFeedAccountCreateObject.Currency;
            bankFeedAccount.CountryCode = bankFeedAccountCreateObject.Country;
            bankFeedAccount.TranslatorAccountId = bankFeedAccountCreateObject.FeedId;
            bankFeedAccount.RegistrationStatus = "ACTIVE";
            bankFeedAccount.RegistrationStatusLastUpdate = DateUtility.TodayForServices();
            bankFeedAccount.BankAccountFieldPartiallyHeld = false;
            bankFeedAccount.IsLinkedAccountAutoCreated = bankFeedAccountCreateObject.IsLinkedAccountAutoCreated;

            return bankFeedAccount;
        }

        /// <summary>
        /// Changes the passed account in place and returns that same instance; BankId and
        /// TranslatorAccountId are left unchanged, so the account stays tied to its bank and feed.
        /// </summary>
        public ISAPIBankFeedAccount UpdateBankFeedAccount(ISAPIBankFeedAccount bankFeedAccount, IBankFeedImportObject bankFeedImportObject)
        {
            bankFeedAccount.BankAccountName = bankFeedImportObject.Account.Name;
            bankFeedAccount.BankAccountNumber = bankFeedImportObject.Account.Number;
            bankFeedAccount.BankAccountType = bankFeedImportObject.Account.Type;
            bankFeedAccount.BankNumber = bankFeedImportObject.Account.BSB;
            bankFeedAccount.BankCurrencyCode = bankFeedImportObject.Account.Currency;
            bankFeedAccount.CountryCode = bankFeedImportObject.Account.Country;

            // The comparison ignores case, so a stored "Active" counts as active and keeps its
            // date; only a real change of status resets RegistrationStatusLastUpdate.
            // RegistrationStatus is expected to be non-null here.
            if (bankFeedAccount.RegistrationStatus.ToLower() != "active")
            {
                bankFeedAccount.RegistrationStatus = "ACTIVE";
                bankFeedAccount.RegistrationStatusLastUpdate = DateUtility.TodayForServices();
            }
            
            return bankFeedAccount;
        }

        public ISAPIBankFeedEvent ToBankFeedEvent(ISAPIBankFeedAccount bankFeedAccount, IBankFeedImportObject bankFeedImportObject)
        {
            // The event references the account by Id, so the account must already be saved or an
            // ArgumentException is thrown.
            if (bankFeedAccount == null || IdExtension.IsNew(bankFeedAccount.Id))
                throw new ArgumentException("BankFeedAccount.Id required for BankFeedEvent reference");

            var bankFeedEvent = _factory.CreateRepository<IBankFeedsRepository>().GetNewBankFeedEvent();

            // A transaction-type event carries no translator balance or balance amount, and both
            // accrued interest values are zero.
            bankFeedEvent.Type = BankFeedEventType.EventTransaction;
            bankFeedEvent.BankFeedAccountId = bankFeedAccount.Id;
            bankFeedEvent.TranslatorBalanceId = null;
            bankFeedEvent.BalanceAmount = null;

            // Need to pass this value in even though it is not used
            bankFeedEvent.ClosingBalanceAmount = bankFeedImportObject.Account.Balance;
            bankFeedEvent.AccruedCreditInterest = 0;
            bankFeedEvent.AccruedDebitInterest = 0;

            return bankFeedEvent;
        }

        /// <summary>
        /// The amount is stored as an absolute value and the direction lives in IsCredit alone, so
        /// an import amount of -25.50 is saved as 25.50. TextField starts as the description and is
        /// changed only for cheques below.
        /// </summary>
        public ISAPIBankFeedTransaction ToBankFeedEventTransaction(IBankFeedImportTransaction importTransaction, bool isCurrencyAud = true)
        {
            var transaction = _factory.CreateRepository<IBankFeedsRepository>().GetNewBankFeedTransaction();

            transaction.TranslatorTransactionId = importTransaction.TransactionId;
            transaction.TransactionCode = importTransaction.TransactionCode;
            transaction.Date = importTransaction.Date;
            transaction.Amount = Math.Abs(importTransaction.Amount);
            transaction.IsCredit = importTransaction.IsCredit;
            transaction.OtherParty = null;
            transaction.Reference = importTransaction.Reference;
            transaction.Analysis = null;
            transaction.Description = importTransaction.Description;
            transaction.TextField = importTransaction.Description;

            var transactionTypeHelper = new BankFeedTransactionTypeHelper();
            // The transaction code is classified together with isCurrencyAud, which defaults to
            // true when the caller omits it.
            var feedTransactionType = transactionTypeHelper.GetTransactionType(importTransaction.TransactionCode, isCurrencyAud);

            if (feedTransactionType == BankFeedTransactionType.Cheque)
            {
                // A cheque gets the prefix only when the reference and the description are both
                // present and the description does not already contain the reference: reference
                // 001234 with description RENT gives "CHEQUE 001234 RENT", while description "CHQ
                // 001234" stays as it is. Contains is case-sensitive.
                if (!String.IsNullOrEmpty(importTransaction.Reference) &&
                    !String.IsNullOrEmpty(importTransaction.Description) &&
                    !importTransaction.Description.Contains(importTransaction.Reference))
                {
                    transaction.TextField = "CHEQUE " + importTransaction.Reference + " " + importTransaction.Description;
                }
            }

            // Each new transaction starts as NotMatched.
            transaction.FeedTransactionStatus = FeedTransactionStatus.NotMatched;

            return transaction;
        }
        
        /// <summary>
        /// Distinct with the id comparer keeps the first transaction for each TransactionId in the
        /// input order and drops later repeats.
        /// </summary>
        public List<IBankFeedImportTransaction> GetDistinctBankFeedImportTransactions(List<IBankFeedImportTransaction> importTransactions)
        {
            return importTransactions.Distinct(new BankFeedImportTransactionTransactionIdComparer()).ToList();
        }

        /// <summary>
        /// With no existing rows the same list instance is returned, not a copy; otherwise a new
        /// filtered list is built.
        /// </summary>
        public List<IBankFeedImportTransaction> GetNewBankFeedImportTransactions(List<IBankFeedImportTransaction> importTransactions, List<IExistingBankFeedTransaction> existingTransactions)
        {
            if (existingTransactions.Count == 0)
            {
                return importTransactions;
            }

            //Filter out the duplicated TransactionIds
            var duplicatedIds = existingTransactions.Where(transaction => transaction.IsIdDuplicated).Select(transaction => transaction.TranslatorTransactionId).ToHashSet();
            // Existing rows of any type can flag an id as duplicated, but only transaction-type
            // events take part in the content match below.
            var existingTransactionEvents = existingTransactions.Where(transaction => transaction.Type == BankFeedEventType.EventTransaction).ToList();
            // The key is date, amount, credit flag and description. Tuple equality compares the
            // values, and grouping first means repeated keys among existing rows cannot make
            // ToDictionary throw.
            var sameDateAndAmountTransactionDictionary = existingTransactionEvents.GroupBy(a => new Tuple<DateTime, decimal, bool, string>(a.Date, a.Amount, a.IsCredit, a.Description)).ToDictionary(a => a.Key, a => a);

            //Filter out the duplicated TransactionIds
            return importTransactions.Where(a => !duplicatedIds.Contains(a.TransactionId)).Where(a => !sameDateAndAmountTransactionDictionary.ContainsKey(new Tuple<DateTime, decimal, bool, string>(a.Date, Math.Abs(a.Amount), a.IsCredit, a.Description))).ToList();
        }

        //Enable the Distinct() check to work with objects instead of default references
        private class BankFeedImportTransactionTransactionIdComparer : IEqualityComparer<IBankFeedImportTransaction>
        {
            /// <summary>
            /// Equality is by TransactionId only; if either side is null the pair is unequal, even
            /// when both are null.
            /// </summary>
            public bool Equals(IBankFeedImportTransaction x, IBankFeedImportTransaction y)
            {
                return x != null && y != null && x.TransactionId == y.TransactionId;
            }

            /// <summary>
            /// The hash uses the same TransactionId that Equals compares, so equal transactions
            /// land in the same bucket for Distinct.
            /// </summary>
            public int GetHashCode(IBankFeedImportTransaction obj)
            {
                return obj.TransactionId.GetHashCode();
            }
        }
    }
}
