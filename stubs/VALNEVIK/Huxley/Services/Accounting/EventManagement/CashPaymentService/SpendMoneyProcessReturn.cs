// Stand-in for the accounting engine's result of saving a spend money.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.Services.Accounting.EventManagement.CashPaymentService
{
    public class SpendMoneyProcessReturn
    {
        public IEnumerable<IValidationResult> ValidationResults { get; set; }
        public int? UpdatedCashPaymentId { get; set; }
        public string LastCreatedEventId { get; set; }
    }
}
