// Stand-in for the accounting engine's result of saving a receive money.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.Services.Accounting.EventManagement.CashReceiptService
{
    public class ReceiveMoneyProcessReturn
    {
        public IEnumerable<IValidationResult> ValidationResults { get; set; }
        public int? UpdatedCashReceiptId { get; set; }
        public string LastCreatedEventId { get; set; }
    }
}
