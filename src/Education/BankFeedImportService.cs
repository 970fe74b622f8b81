/*
 * Imports bank transactions for one account. The public Import parses file content into
 * transactions with the parser and passes them to the internal Import. The internal Import runs
 * inside a transaction scope and an adapter context. It makes sure a bank feed account exists for
 * the account, creating the bank and then the bank feed account from the account if needed. It
 * then stores all the transactions as a single bank feed event.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.BankFeeds.Education;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Education
{
    /// <summary>
    /// Plain settable holder for one transaction, implementing the interface the internal Import
    /// consumes.
    /// </summary>
    public class BankFeedImportTransaction : IBankFeedImportTransaction
    {
        public string TransactionId { get; set; }
        public int TransactionCode { get; set; }
        public string Reference { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public bool IsCredit { get; set; }
        public string Description { get; set; }
    }

    [RegisterProfiledType(typeof(IBankFeedImportService), ProductCode.All, ComplianceRegion.All)]
    [EndpointContract(typeof(IBankFeedImportService))]
    public class BankFeedImportService : Service, IBankFeedImportService
    {
        private readonly IRepositoryFactoryManager _factory;
        private readonly IBankFeedImportTranslator _translator;
        private readonly IImportBankFeedDataRowParser _parser;

        /// <summary>
        /// Wires the shared repository factory, a new translator over the same company file and
        /// factory, and the parser instance into the internal constructor.
        /// </summary>
        public BankFeedImportService(ICompanyFile cf) : this(cf, RepositoryFactoryManager.Instance, new BankFeedImportTranslator(cf, RepositoryFactoryManager.Instance), ImportBankFeedDataRowParser.Instance) { }

        internal BankFeedImportService(ICompanyFile companyFile, IRepositoryFactoryManager factory, IBankFeedImportTranslator translator, IImportBankFeedDataRowParser parser) : base(companyFile) {
            _factory = factory;
            _translator = translator;
            _parser = parser;
        }

        internal void Import(int accountId, IEnumerable<IBankFeedImportTransaction> transactions)
        {
            // All database work for one import runs in this scope; if anything throws before
            // scope.Complete, the scope is disposed without being completed.
            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var context = _factory.CreateAdapterContext(CompanyFile.Connection))
                {
                    var accountRepo = _factory.CreateRepository<IBankFeedAccountRepository>();
                    // SingleOrDefault yields null when the account has no bank feed account yet,
                    // and throws if more than one matches the id.
                    var bankFeedAccount = accountRepo.GetBankFeedAccountsByAccountIds(context, new[] { accountId }).SingleOrDefault() as ISAPIBankFeedAccount;

                    if (bankFeedAccount == null)
                    {
                        //Create bank feed account
                        var accountService = CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
                        var account = accountService.GetItemById(accountId);

                        // An id with no matching account stops the import here, before any bank or
                        // bank feed row is written.
                        if (account == null)
                            throw new ArgumentException("Account does not exists", "accountId");

                        //must check/create bank in db already
                        var bankRepo = _factory.CreateRepository<IBankRepository>();
                        var bank = _translator.ToBank(account);
                        // The bank is matched on the code the translator derives from the account;
                        // when none exists it is added, committed and read back so dbBank holds
                        // the stored row.
                        var dbBank = bankRepo.GetBankByCode(context, new[] { bank.Code }).SingleOrDefault();
                        
                        if (dbBank == null)
                        {
                            bankRepo.AddBank(context, bank);
                            context.Commit();
                            dbBank = bankRepo.GetBankByCode(context, new[] { bank.Code }).SingleOrDefault();
                        }                        

                        bankFeedAccount = _translator.ToBankFeedAccount(dbBank, account);

                        //add bank feed account
                        accountRepo.AddBankFeedAccount(context, bankFeedAccount);
                        context.Commit();
                        // Read back after the commit so later steps use the stored record; Single
                        // throws unless exactly one row now matches.
                        bankFeedAccount = (ISAPIBankFeedAccount)accountRepo.GetBankFeedAccountsByAccountIds(context, new[] { accountId }).Single();
                    }

                    // Every transaction passed in becomes part of one event, stored in a single
                    // call.
                    var bankFeedEvent = _translator.ToBankFeedEvent(bankFeedAccount, transactions);

                    _factory.CreateRepository<IBankFeedsRepository>().AddBankFeedEventWithTransactions(context, new[] { bankFeedEvent });
                    context.Commit();
                }
                scope.Complete();
            }
        }

        public void Import(int accountId, string fileContent)
        {
            // Parsing happens before any scope or context is opened, so a parse failure writes
            // nothing.
            var transactions = _parser.ToTransactions(fileContent);
            this.Import(accountId, transactions);
        }
    }
}
