/*
 * Declares three Import overloads, taking raw file content, an import object, or a parsed file
 * with its name and ImportDateFormat. It also declares reads of imports and their transactions,
 * deletion by event id, and a blank file object.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.API.Services.BankFeeds.Import
{
    public interface IBankFeedImportService
    {
        void Import(int accountId, string fileContent);
        int Import(IBankFeedImportObject bankFeedImportObject);
        int Import(int accountId, string fileName, IBankFeedFileImportObject data, ImportDateFormat dateFormat);
        IEnumerable<IBankFeedImportInformation> GetBankFeedImportInformation(int accountId);
        IEnumerable<IBankFeedTransactionLine> GetBankFeedImportTransactions(int bankFeedEventId);
        void DeleteImportInformationAndTransactions(int bankFeedEventId);
        IBankFeedFileImportObject GetNewBankFeedFileImportObject();
    }
}
