// Stand-in for the accounting engine's invoice balance and discount summary.
namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities
{
    public interface ISaleDiscountSummary
    {
        int Id { get; }
        decimal BalanceDue { get; }
    }
}
