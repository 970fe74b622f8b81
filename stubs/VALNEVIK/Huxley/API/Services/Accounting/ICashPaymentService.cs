// Stand-in for the accounting engine's spend money service.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ICashPaymentService
    {
        ICashPaymentEvent GetNewItem();
        ICashPaymentEventLineBase GetNewLine();
        ICashPaymentEvent SetTax(ICashPaymentEvent item, int lineIndex, ITaxCode taxCode);
        ICashPaymentEvent SetTax(ICashPaymentEvent item, int lineIndex, ITaxCode taxCode, decimal amount);
        ICashPaymentEvent SetTax(ICashPaymentEvent item, int lineIndex, ITaxCode taxCode, decimal amount, IDictionary<int, ITaxCode> taxCodes);
        ICashPaymentEvent InsertItem(ICashPaymentEvent item);
        ICashPaymentEvent GetItemById(int id);
        void DeleteItems(List<int> ids);
    }
}
