// Stand-in for the accounting engine's receive money tax calculator.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ICashReceiptServiceLocalTax
    {
        CashReceiptEvent SetTaxLocally(CashReceiptEvent item, int lineIndex, ITaxCode taxCode, decimal amount, IDictionary<int, ITaxCode> taxCodes, bool isForCalculation);
        CashReceiptEvent SetTaxLocally(CashReceiptEvent item, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes, bool isForCalculation);
    }
}
