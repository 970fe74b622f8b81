// Stand-in for the accounting engine's receive money container service.
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IReceiveMoneyContainerService
    {
        void ProcessContainer(ReceiveMoneyContainer container, out int? updatedId, out string eventId);
    }
}
