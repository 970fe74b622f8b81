// Stand-in for the accounting engine's service of one kind of business event.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IEventService<T> where T : class, IBaseTransferEvent
    {
        T GetItemById(int id);
        T GetReversal(T item);
        T InsertItem(T item);
        bool DeleteItem(int id, out IEnumerable<IValidationResult> validationResults);
        string GetNextEventId();
    }
}
