/*
 * One bank feed transaction as offered for matching, with an optional account, a description and a
 * display description.
 */
using System;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedTransactionLine
    {
        int BankFeedTransactionId { get; }
        int? AccountId { get; }
        DateTime Date { get; }
        decimal Amount { get; }
        bool IsCredit { get; }
        string Description { get; }
        string DescriptionDisplay { get; }
    }
}
