/*
 * Marker interface with no members, implemented by BankFeedAllocationResponse.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedAllocationResponse
    {
    }
}
