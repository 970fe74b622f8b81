/*
 * Defines the import record linked to a bank feed event, holding the file name, the user, the
 * import date and the span of transaction dates.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.API
{
    public interface ISAPIBankFeedImportInformation : IBankFeedImportInformation
    {
        int BankFeedEventId { get; set; }
        string FileName { get; set; }
        int UserId { get; set; }
        DateTime ImportedDate { get; set; }
        DateTime FirstTransactionDate { get; set; }
        DateTime LastTransactionDate { get; set; }
    }
}
