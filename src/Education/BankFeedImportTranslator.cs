/*
 * Builds new bank, bank feed account and bank feed event entities from an account and a set of
 * imported transactions. Each blank entity comes from a repository made by the factory, and the
 * company file's compliance region picks the currency and country values. The methods must run in
 * order: a bank needs a non-new Id before ToBankFeedAccount accepts it, and that feed account
 * needs a non-new Id before ToBankFeedEvent accepts it. None of the methods here saves what it
 * builds; each only fills in and returns the entity.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Education;

public class BankFeedImportTranslator: IBankFeedImportTranslator
{
    private readonly ICompanyFile _companyFile;
    private readonly IRepositoryFactoryManager _factory;

    public BankFeedImportTranslator(ICompanyFile companyFile, IRepositoryFactoryManager factory)
    {
        _companyFile = companyFile;
        _factory = factory;
    }
    
    public ISAPIBank ToBank(IAccount account)
    {
        ISAPIBank bank = _factory.CreateRepository<IBankRepository>().GetNewBank();
        
        // The account name fills both Code and Name, so two accounts with the same name give banks
        // with the same code.
        bank.Code = account.BankingDetails.BankDetails.AccountName;
        bank.Name = account.BankingDetails.BankDetails.AccountName;
        bank.IsActive = true;
        
        return bank;
    }

    public ISAPIBankFeedAccount ToBankFeedAccount(ISAPIBank bank, IAccount account)
    {
        // Only the bank is checked; a null account or missing banking details fail later when the
        // properties are read.
        if (bank is null || bank.Id.IsNew())
        {
            throw new ArgumentException("Bank.Id required for BankFeedAccount reference");
        }
        
        ISAPIBankFeedAccount bankFeedAccount = _factory.CreateRepository<IBankFeedAccountRepository>().GetNewBankFeedAccount();
            
        bankFeedAccount.BankId = bank.Id;
        // When CreateBankFile is set, the ABA account number is used in place of the plain account
        // number.
        bankFeedAccount.BankAccountNumber = account.BankingDetails.CreateBankFile ? account.BankingDetails.BankDetails.ABAAccountNumber : account.BankingDetails.BankDetails.AccountNumber;
        bankFeedAccount.BankNumber = account.BankingDetails.BankDetails.BankNumber;
        bankFeedAccount.BankAccountName = account.BankingDetails.BankDetails.AccountName;
        bankFeedAccount.AccountId = account.Id;
        bankFeedAccount.TranslatorAccountId = "EDU20000058";

        // Only the NZ region is special-cased: NZ gives "NZD", "NZD" and "NZ" for these three
        // fields, and every other region, AU included, gives "AUD", "AUD" and "AU".
        bankFeedAccount.BankAccountType = _companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ ? "NZD" : "AUD";
        bankFeedAccount.BankCurrencyCode = _companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ ? "NZD" : "AUD";
        bankFeedAccount.CountryCode = _companyFile.ProductProfile.ComplianceRegion == ComplianceRegion.NZ ? "NZ" : "AU";
        bankFeedAccount.BankAccountFieldPartiallyHeld = false;
        bankFeedAccount.RegistrationStatus = "ACTIVE";
        bankFeedAccount.RegistrationStatusLastUpdate = DateUtility.TodayForServices();
        
        return bankFeedAccount;
    }

    /// <summary>
    /// One repository makes both the event and its transactions, and every transaction is added to
    /// the event. An empty sequence gives an event with no transactions. The sequence is enumerated
    /// once, inside the loop.
    /// </summary>
    public ISAPIBankFeedEvent ToBankFeedEvent(ISAPIBankFeedAccount bankAccount, IEnumerable<IBankFeedImportTransaction> transactions)
    {
        if (bankAccount == null || bankAccount.Id.IsNew())
        {
            throw new ArgumentException("BankFeedAccount.Id required for BankFeedEvent reference");
        }
        
        var repository = _factory.CreateRepository<IBankFeedsRepository>();
        ISAPIBankFeedEvent bankFeedEvent = repository.GetNewBankFeedEvent();
        
        bankFeedEvent.Type = -1;
        bankFeedEvent.BankFeedAccountId = bankAccount.Id;
        bankFeedEvent.TranslatorBalanceId = 10002745;
        bankFeedEvent.BalanceDate = DateUtility.TodayForServices();
        // The balance is always zero with today's date; no figure is taken from the transactions.
        bankFeedEvent.BalanceAmount = 0m;
        bankFeedEvent.AccruedCreditInterest = 0m;
        bankFeedEvent.AccruedDebitInterest = 0m;
        
        foreach (IBankFeedImportTransaction transaction in transactions)
        {
            ISAPIBankFeedTransaction bankFeedTransaction = repository.GetNewBankFeedTransaction();

            // Every transaction gets the same fixed identifiers and texts below and starts as
            // NotImported. Only the date, amount, credit flag and description come from the
            // import.
            bankFeedTransaction.BankFeedEventId = bankFeedEvent.Id;
            bankFeedTransaction.TranslatorTransactionId = "3073-ghfhfjhgf-hkkkjk";
            bankFeedTransaction.TransactionCode = 9;
            bankFeedTransaction.OtherParty = "";
            bankFeedTransaction.Reference = "";
            bankFeedTransaction.Analysis = "analysis 113";
            bankFeedTransaction.Particulars = "Particul 1373";
            bankFeedTransaction.FeedTransactionStatus = FeedTransactionStatus.NotImported;
            bankFeedTransaction.Note = null;
            
            bankFeedTransaction.Date = transaction.Date;
            bankFeedTransaction.Amount = transaction.Amount;
            bankFeedTransaction.IsCredit = transaction.IsCredit;
            bankFeedTransaction.Description = transaction.Description;
            // The description is copied into TextField as well, so both fields hold the same text.
            bankFeedTransaction.TextField = transaction.Description;
            bankFeedEvent.AddBankFeedTransaction(bankFeedTransaction);
        }
  
        return bankFeedEvent;
    }
}
