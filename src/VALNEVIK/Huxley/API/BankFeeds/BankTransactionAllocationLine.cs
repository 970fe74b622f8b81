/*
 * Settable implementation of IBankTransactionAllocationLine. It holds the bank feed transaction
 * and bank account, how the transaction is matched, the event type and date, an optional card and
 * memo, and the account lines to allocate.
 */
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public class BankTransactionAllocationLine : IBankTransactionAllocationLine
    {
        public int BankFeedTransactionId { get; set; }
        public int BankAccountId { get; set; }
        public BankFeedMatchingType MatchingType { get; set; }
        public BusinessEventOfType BusinessEventType { get; set; }
        public bool? IsReportable { get; set; }
        public DateTime DateOccurred { get; set; }
        public int? CardId { get; set; }
        public string Memo { get; set; }
        public BankTransactionAllocationJournalLine[] JournalLines { get; set; }
    }
}
