/*
 * Holds the approved journal lines and an error for a bank transaction approval.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public class BankTransactionApprovalResponse : IBankTransactionApprovalResponse
    {
        public IEnumerable<IBankTransactionApprovalLine> JournalLines { get; set; }
        public IBankTransactionOperationError Error { get; set; }
    }
}
