// Stand-in for the accounting engine's bill payment container service.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IPayBillContainerService
    {
        PayBillContainerObject GetNewPayBillContainerObject(PayBillEvent payBill, int? accountId);
        void ProcessContainerPayBill(IPayBillContainer container, out PayBillResult result);
    }
}
