/*
 * Builds bank, bank feed account, transaction and event entities from import objects or
 * account-create requests, and updates an existing account from an import. It also filters import
 * transactions, either down to distinct ones or down to those absent from the existing
 * transactions. ToBankFeedEventTransaction takes the currency to be AUD unless the caller passes
 * false.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public interface IBankFeedsHelper
    {
        ISAPIBank ToBank(string institutionName);
        ISAPIBankFeedAccount ToNewBankFeedAccount(ISAPIBank bank, IBankFeedImportObject bankFeedImportObject);
        ISAPIBankFeedAccount ToNewBankFeedAccount(ISAPIBank bank, VALNEVIK.Huxley.API.Services.BankFeeds.IBankFeedAccountCreateObject bankFeedAccountCreateObject);
        ISAPIBankFeedAccount UpdateBankFeedAccount(ISAPIBankFeedAccount bankFeedAccount, IBankFeedImportObject bankFeedImportObject);
        ISAPIBankFeedTransaction ToBankFeedEventTransaction(IBankFeedImportTransaction importTransaction, bool isCurrencyAud = true);
        ISAPIBankFeedEvent ToBankFeedEvent(ISAPIBankFeedAccount bankFeedAccount,
            IBankFeedImportObject bankFeedImportObject);

        List<IBankFeedImportTransaction> GetDistinctBankFeedImportTransactions(
            List<IBankFeedImportTransaction> importTransactions);

        List<IBankFeedImportTransaction> GetNewBankFeedImportTransactions(
            List<IBankFeedImportTransaction> importTransactions,
            List<IExistingBankFeedTransaction> existingTransactions);
    }
}
