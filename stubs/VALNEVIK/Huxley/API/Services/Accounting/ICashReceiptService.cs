// Stand-in for the accounting engine's receive money service.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ICashReceiptService
    {
        ICashReceiptEvent GetNewItem();
        ICashReceiptEventLineBase GetNewLine();
        ICashReceiptEvent SetTax(ICashReceiptEvent item, int lineIndex, ITaxCode taxCode);
        ICashReceiptEvent SetTax(ICashReceiptEvent item, int lineIndex, ITaxCode taxCode, decimal amount);
        ICashReceiptEvent InsertItem(ICashReceiptEvent item);
        ICashReceiptEvent GetItemById(int id);
        void DeleteItems(List<int> ids);
    }
}
