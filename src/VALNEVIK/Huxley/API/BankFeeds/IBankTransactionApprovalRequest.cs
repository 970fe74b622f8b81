/*
 * One approval request: the bank feed transaction, an optional feed account, payment details,
 * adjustments and approval lines, each given as interfaces.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankTransactionApprovalRequest
    {
        int BankFeedTransactionId { get; }
        int? BankFeedAccountId { get; }
        IPaymentInfo PaymentInfo { get; }
        IAdjustment[] Adjustments { get; }
        IEnumerable<IBankTransactionApprovalLine> BankTransactionLines { get; }
    }
}
