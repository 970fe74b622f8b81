// Stand-in for the accounting engine's bill or order balance and discount summary.
namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities
{
    public interface IPurchaseDiscountSummary
    {
        int Id { get; }
        string EventId { get; }
        decimal BalanceDue { get; }
    }
}
