/*
 * Converts file-imported bank statement data into bank feed entities created by repositories from
 * the factory. These are a feed account linked to a ledger account, a transactions event for that
 * feed account, one feed transaction per statement line, and the import's metadata. It also
 * filters statement lines, dropping those dated before the conversion or lock date and those
 * already stored as feed transactions. The ledger account needs an id before ToNewBankFeedAccount,
 * and the feed account needs one before ToBankFeedEvent, so each must be saved before the next
 * step. None of these methods saves the entities it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Import
{
    public class BankFeedFileImportHelper : IBankFeedFileImportHelper
    {
        private readonly ICompanyFile _companyFile;
        private readonly IRepositoryFactoryManager _factory;

        public BankFeedFileImportHelper(ICompanyFile companyFile, IRepositoryFactoryManager factory)
        {
            _companyFile = companyFile;
            _factory = factory;
        }

        public ISAPIBankFeedAccount ToNewBankFeedAccount(IAccount account, IBankStatementInformation bankStatementInformation)
        {
            // Rejected when null or not yet saved, because the feed account stores this id and
            // builds its translator id from it.
            if (account == null || account.Id.IsNew())
            {
                throw new ArgumentException("Account.Id required for BankFeedAccount reference");
            }

            var repo = _factory.CreateRepository<IBankFeedAccountRepository>();

            // ReSharper disable once UseObjectOrCollectionInitializer
            var bankFeedAccount = repo.GetNewBankFeedAccount();
            bankFeedAccount.AccountId = account.Id;

            // BankFeedAccount description (i.e. BankAccountName) maps to the db column BankAccountName 
            // nvarchar(255) NOT NULL, so always truncate to 255 characters
            var description = "ImportedFromFile - " + account.AccountName;
            // The prefix is 19 characters, so names up to 236 characters stay whole. A
            // 300-character name gives 319 characters, cut to 255.
            bankFeedAccount.BankAccountName = description.Substring(0, Math.Min(description.Length, 255));

            // For example, account id 42 gives "IMP42".
            bankFeedAccount.TranslatorAccountId = $"IMP{account.Id}";

            // Only the Bank and CreditCard subtypes get a type label. Every other subtype stores
            // an empty string.
            switch (account.SubType)
            {
                case SubAccountType.Bank:
                    bankFeedAccount.BankAccountType = "bank account";
                    break;
                case SubAccountType.CreditCard:
                    bankFeedAccount.BankAccountType = "credit card";
                    break;
                default:
                    bankFeedAccount.BankAccountType = string.Empty;
                    break;
            }

            return bankFeedAccount;
        }

        public ISAPIBankFeedEvent ToBankFeedEvent(ISAPIBankFeedAccount bankFeedAccount)
        {
            // The event references the feed account by id, so the feed account must already be
            // saved.
            if (bankFeedAccount == null || bankFeedAccount.Id.IsNew())
            {
                throw new ArgumentException("BankFeedAccount.Id required for BankFeedEvent reference");
            }

            var repo = _factory.CreateRepository<IBankFeedsRepository>();

            var bankFeedEvent = repo.GetNewBankFeedEvent();
            bankFeedEvent.Type = BankFeedEventType.Transactions;
            bankFeedEvent.BankFeedAccountId = bankFeedAccount.Id;
            // A file import carries no balance, so the balance id and both balance amounts stay
            // null.
            bankFeedEvent.TranslatorBalanceId = null;
            bankFeedEvent.BalanceAmount = null;
            bankFeedEvent.ClosingBalanceAmount = null;

            // SAPI returns 0 for these never-used fields which were in this order new-money returns.
            // Perhaps never used field are being updated this way too unnecessarily in SAPI.
            bankFeedEvent.AccruedCreditInterest = 0m;
            bankFeedEvent.AccruedDebitInterest = 0m;

            return bankFeedEvent;
        }

        public ISAPIBankFeedTransaction ToBankFeedEventTransaction(IBankStatementLine importTransaction)
        {
            var repo = _factory.CreateRepository<IBankFeedsRepository>();

            var bankFeedTransaction = repo.GetNewBankFeedTransaction();
            // A fresh GUID for each line, so converting the same line twice yields two different
            // translator ids.
            bankFeedTransaction.TranslatorTransactionId = Guid.NewGuid().ToString();
            bankFeedTransaction.Date = importTransaction.Date;
            // Stored unsigned. An amount of -12.50 becomes 12.50, and the direction is carried
            // only by the copied IsCredit flag.
            bankFeedTransaction.Amount = Math.Abs(importTransaction.Amount);
            bankFeedTransaction.IsCredit = importTransaction.IsCredit;
            bankFeedTransaction.OtherParty = null;
            bankFeedTransaction.Reference = importTransaction.Reference;
            bankFeedTransaction.Analysis = null; // unused
            bankFeedTransaction.Description = importTransaction.Description;
            bankFeedTransaction.TextField = null; // unused
            // The payee goes into Particulars, while OtherParty stays null.
            bankFeedTransaction.Particulars = importTransaction.Payee;
            // New lines start unlinked to any ledger transaction.
            bankFeedTransaction.FeedTransactionStatus = FeedTransactionStatus.NotLinked;

            return bankFeedTransaction;
        }

        public ISAPIBankFeedImportInformation ToBankFeedImportInformation(
            int bankFeedEventId, 
            string fileName, 
            List<IBankStatementLine> transactions)
        {
            var repo = _factory.CreateRepository<IBankFeedsRepository>();

            var bankFeedImportInformation = repo.GetNewBankFeedImportInformation();
            bankFeedImportInformation.BankFeedEventId = bankFeedEventId;
            bankFeedImportInformation.FileName = fileName;
            // Records the current user and the services clock time as the import's owner and
            // timestamp.
            bankFeedImportInformation.UserId = _companyFile.CurrentUser.Id;
            bankFeedImportInformation.ImportedDate = DateUtility.NowForServices();

            // Sorting lets First and Last give the earliest and latest dates. Lines on days 5, 1
            // and 9 give 1 as the first date and 9 as the last.
            var transactionsByDate = transactions
                .OrderBy(x => x.Date)
                .ToList();

            // First throws on an empty list, so at least one transaction must be passed.
            bankFeedImportInformation.FirstTransactionDate = transactionsByDate
                .Select(x => x.Date)
                .First();

            bankFeedImportInformation.LastTransactionDate = transactionsByDate
                .Select(x => x.Date)
                .Last();

            return bankFeedImportInformation;
        }

        public List<IBankStatementLine> ExcludeTransactionsPriorToConversionAndLockDate(
            List<IBankStatementLine> importTransactions,
            DateTime conversionDate,
            DateTime? lockDate)
        {
            // Keeps lines on or after the conversion date and, when a lock date is set, on or
            // after it too. A line dated exactly on a boundary is kept. With conversion on day 1
            // and the lock on day 10, a line on day 5 is dropped.
            return importTransactions
                .Where(x => (x.Date >= conversionDate) && (!lockDate.HasValue || x.Date >= lockDate.Value))
                .ToList();
        }

        /// <summary>
        /// Only stored transactions are compared, so two identical lines within one import both
        /// pass through.
        /// </summary>
        public List<IBankStatementLine> GetNewBankFeedImportTransactions(
            List<IBankStatementLine> importTransactions,
            List<ISAPIBankFeedTransaction> existingTransactions)
        {
            // A line counts as existing when date, amount, credit flag and description all match;
            // reference and payee are ignored. Stored amounts are absolute, so the import amount is
            // compared without its sign. Each line is checked against every existing transaction,
            // so cost grows with the product of the two counts.
            return importTransactions
                .Where(i => !existingTransactions.Any(e => e.Date == i.Date &&
                                                           e.Amount == Math.Abs(i.Amount) &&
                                                           e.IsCredit == i.IsCredit &&
                                                           e.Description == i.Description))
                .ToList();
        }
    }
}
