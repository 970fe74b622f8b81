using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.LiveServices.Services.API
{
    public interface ISAPIBusinessEventService
    {
        /// <summary>
        /// The business event with the id, as the accounting engine's event of its kind, or null.
        /// </summary>
        IBaseTransferEvent GetEventById(int businessEventId);

        IBaseTransferEvent GetTransferEventById(int businessEventId);
    }
}
