using System;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IExistingBankFeedTransaction
    {
        bool IsIdDuplicated { get; set; }
        string TranslatorTransactionId { get; }

        /// <summary>
        /// The type of the event the transaction was stored under.
        /// </summary>
        int Type { get; }

        DateTime Date { get; }
        decimal Amount { get; }
        bool IsCredit { get; }
        string Description { get; }
    }
}
