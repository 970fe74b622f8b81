// Stand-in for the accounting engine's invoice or bill balance summary.
namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities
{
    public class DiscountSummary : ISaleDiscountSummary, IPurchaseDiscountSummary
    {
        public int Id { get; set; }
        public string EventId { get; set; }
        public decimal BalanceDue { get; set; }
    }
}
