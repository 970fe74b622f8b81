/*
 * Finds a business event by id, asking the receive money service first and the spend money service
 * only when that gives null. The company file's application creates both services for that file.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.LiveServices.Services.API;

namespace VALNEVIK.Huxley.LiveServices.Services
{
    /// <summary>
    /// Reads business events of the kinds that bank feeds create: receive money and spend money.
    /// </summary>
    public class BusinessEventService : ISAPIBusinessEventService
    {
        private readonly ICompanyFile _companyFile;

        public BusinessEventService(ICompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public IBaseTransferEvent GetEventById(int businessEventId)
        {
            // The cast gives both sides of ?? one type. A null receipt result stays null, which
            // lets the payment lookup run.
            return (IBaseTransferEvent)_companyFile.Application.CreateService<ICashReceiptService>(_companyFile).GetItemById(businessEventId)
                ?? _companyFile.Application.CreateService<ICashPaymentService>(_companyFile).GetItemById(businessEventId);
        }

        public IBaseTransferEvent GetTransferEventById(int businessEventId)
        {
            // Delegates unchanged, so the two methods always agree.
            return GetEventById(businessEventId);
        }
    }
}
