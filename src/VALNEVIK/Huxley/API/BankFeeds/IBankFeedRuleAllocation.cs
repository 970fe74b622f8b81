/*
 * Exposes only the amount of a rule allocation.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedRuleAllocation
    {
        decimal Amount { get; }
    }
}
