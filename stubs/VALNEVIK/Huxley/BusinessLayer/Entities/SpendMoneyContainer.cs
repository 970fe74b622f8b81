// Stand-in for the accounting engine's spend money container.
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class SpendMoneyContainer
    {
        public ICashPaymentEvent CashPaymentEvent { get; set; }
    }
}
