/*
 * Names the bank feed transaction of a line proposed from a rule.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedMatchProposedLine
    {
        int BankFeedTransactionId { get; }
    }
}
