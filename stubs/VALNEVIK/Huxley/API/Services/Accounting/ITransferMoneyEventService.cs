// Stand-in for the accounting engine's transfer money service.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface ITransferMoneyEventService
    {
        void DeleteItems(List<int> ids);
    }
}
