// Stand-in for the accounting engine's spend money tax calculator.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ICashPaymentServiceLocalTax
    {
        CashPaymentEvent SetTaxLocally(CashPaymentEvent item, int lineIndex, ITaxCode taxCode, decimal amount, IDictionary<int, ITaxCode> taxCodes, bool isForCalculation);
        CashPaymentEvent SetTaxLocally(CashPaymentEvent item, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes, bool isForCalculation);
    }
}
