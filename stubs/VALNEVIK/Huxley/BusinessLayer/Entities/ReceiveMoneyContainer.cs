// Stand-in for the accounting engine's receive money container.
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class ReceiveMoneyContainer
    {
        public ICashReceiptEvent CashReceiptEvent { get; set; }
    }
}
