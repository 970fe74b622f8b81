// Stand-in for the accounting engine's tax code service.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface ITaxCodeService
    {
        ITaxCode GetItemById(int id);
        IEnumerable<ITaxCode> GetMultipleItemsById(IEnumerable<int> ids);
        IEnumerable<ITaxCode> GetAllItems();
    }
}
