/*
 * Wraps one error code for a failed bank transaction operation.
 */
using VALNEVIK.Huxley.API.Services.BankFeeds;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public class BankTransactionOperationError : IBankTransactionOperationError
    {
        public BankTransactionOperationErrorCode Code { get; set; }
    }
}
