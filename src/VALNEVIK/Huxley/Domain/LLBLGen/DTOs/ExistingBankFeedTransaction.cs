/*
 * Describes a bank feed transaction already on record. IsIdDuplicated flags whether its translator
 * transaction id is repeated.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class ExistingBankFeedTransaction : IExistingBankFeedTransaction
    {
        public bool IsIdDuplicated { get; set; }
        public string TranslatorTransactionId { get; set; }
        public int Type { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public bool IsCredit { get; set; }
        public string Description { get; set; }
    }
}
