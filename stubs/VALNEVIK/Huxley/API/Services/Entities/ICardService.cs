// Stand-in for the accounting engine's card (contact) service.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface ICardService
    {
        ICard GetItemById(int id);
        IEnumerable<ICard> GetMultipleItemsById(IEnumerable<int> ids);
    }
}
