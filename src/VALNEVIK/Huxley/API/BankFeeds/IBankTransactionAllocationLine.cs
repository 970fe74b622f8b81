/*
 * Read-only view of an allocation line, which BankTransactionAllocationLine implements with
 * setters. Its journal lines are a concrete array, not interfaces.
 */
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankTransactionAllocationLine
    {
        int BankFeedTransactionId { get; }
        int BankAccountId { get; }
        BankFeedMatchingType MatchingType { get; }
        BusinessEventOfType BusinessEventType { get; }
        bool? IsReportable { get; }
        DateTime DateOccurred { get; }
        int? CardId { get; }
        string Memo { get; }
        BankTransactionAllocationJournalLine[] JournalLines { get; }
    }
}
