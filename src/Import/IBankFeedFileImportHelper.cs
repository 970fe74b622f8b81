/*
 * Contract for turning bank statement data into bank feed records. It builds a new account from an
 * account and statement information, an event from that account, transactions from statement
 * lines, and import information keyed by an event id and file name. It also offers two filters
 * over statement lines.
 */
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Import
{
    public interface IBankFeedFileImportHelper
    {
        ISAPIBankFeedAccount ToNewBankFeedAccount(IAccount account, IBankStatementInformation bankStatementInformation);

        ISAPIBankFeedTransaction ToBankFeedEventTransaction(IBankStatementLine importTransaction);

        ISAPIBankFeedEvent ToBankFeedEvent(ISAPIBankFeedAccount bankFeedAccount);

        ISAPIBankFeedImportInformation ToBankFeedImportInformation(int bankFeedEventId, string fileName, List<IBankStatementLine> transactions);

        /// <summary>
        /// lockDate is nullable, so a caller may pass no lock date, while conversionDate is always
        /// required.
        /// </summary>
        List<IBankStatementLine> ExcludeTransactionsPriorToConversionAndLockDate(List<IBankStatementLine> importTransactions, System.DateTime conversionDate, System.DateTime? lockDate);

        /// <summary>
        /// Takes the incoming statement lines and the transactions already recorded, and returns a
        /// list of statement lines.
        /// </summary>
        List<IBankStatementLine> GetNewBankFeedImportTransactions(List<IBankStatementLine> importTransactions, List<ISAPIBankFeedTransaction> existingTransactions);
    }
}
