/*
 * Parses the text content of an imported file into bank feed import transactions.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Education
{
    public interface IImportBankFeedDataRowParser
    {
        IEnumerable<IBankFeedImportTransaction> ToTransactions(string fileContent);
    }
}
