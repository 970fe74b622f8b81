/*
 * Defines a bank feed event that carries optional balance figures and accrued interest and that
 * collects transactions.
 */
using System;

namespace VALNEVIK.Huxley.Domain.LLBLGen.API
{
    public interface ISAPIBankFeedEvent
    {
        int Id { get; }
        int Type { get; set; }
        int BankFeedAccountId { get; set; }
        long? TranslatorBalanceId { get; set; }
        DateTime? BalanceDate { get; set; }
        decimal? BalanceAmount { get; set; }
        decimal? ClosingBalanceAmount { get; set; }
        decimal AccruedCreditInterest { get; set; }
        decimal AccruedDebitInterest { get; set; }

        /// <summary>
        /// BankFeedEventEntity casts its argument to BankFeedTransactionEntity, so other
        /// implementations of the transaction interface fail there.
        /// </summary>
        void AddBankFeedTransaction(ISAPIBankFeedTransaction bankFeedTransaction);
    }
}
