// Stand-in for the accounting engine's invoice payment container service.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IReceivePaymentContainerService
    {
        void ProcessContainerRecPayment(IReceivePaymentContainer container, out ReceivePaymentResult result);
    }
}
