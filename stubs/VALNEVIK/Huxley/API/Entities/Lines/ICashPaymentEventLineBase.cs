// Stand-in for the accounting engine's spend money line contract.
namespace VALNEVIK.Huxley.API.Entities.Lines
{
    public interface ICashPaymentEventLineBase
    {
        int Id { get; }
        int? AccountId { get; set; }
        LineAmount Amount { get; set; }
        string Description { get; set; }
        int? JobId { get; set; }
    }
}
