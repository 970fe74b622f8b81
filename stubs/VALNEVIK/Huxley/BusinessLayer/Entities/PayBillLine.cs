// Stand-in for the accounting engine's bill payment line, paying a bill or a purchase order.
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class PayBillLine
    {
        public int PurchaseEventId { get; set; }
        public int PurchaseOrderId { get; set; }
        public LineAmount Amount { get; set; } = new LineAmount();
        public int? AccountId { get; set; }
        public string Description { get; set; }
    }
}
