/*
 * One imported bank transaction: its id and code, date, amount with a credit flag, reference and
 * description.
 */
using System;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedImportTransaction
    {
        string TransactionId { get; }
        int TransactionCode { get; }
        DateTime Date { get; }
        decimal Amount { get; }
        bool IsCredit { get; }
        string Reference { get; }
        string Description { get; }
    }
}
