/*
 * Request model for recording a payment against a bank feed transaction: header fields name the
 * transaction, date, account, card, event type and memo, and each PaymentLines entry links an
 * amount and an optional discount to a source event or order. Every field is nullable, so nothing
 * here forces a value to be present.
 */
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    public class BankTransactionPaymentRequest
    {
        public int? BankFeedTransactionId { get; set; }
        public DateTime? DateOccurred { get; set; }
        public string Memo { get; set; }
        public int? AccountId { get; set; }
        public BusinessEventOfType? BusinessEventType { get; set; }
        public int? CardId { get; set; }
        public string EventId { get; set; }
        public BankTransactionPaymentRequestLine[] PaymentLines { get; set; }
    }

    public class BankTransactionPaymentRequestLine
    {
        public int? SourceEventId { get; set; }
        public int? SourceOrderId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? DiscountAmount { get; set; }
    }
}
