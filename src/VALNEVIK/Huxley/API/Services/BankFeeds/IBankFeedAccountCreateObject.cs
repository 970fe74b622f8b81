/*
 * The details of a feed account to find or create, passed to
 * GetExistingOrCreateNewBankFeedAccount. All are read-only, including whether the linked account
 * was auto-created.
 */
namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    public interface IBankFeedAccountCreateObject
    {
        string FeedId { get; }
        string Name { get; }
        string Type { get; }
        string Number { get; }
        string BSB { get; }
        string Currency { get; }
        string Country { get; }
        string InstitutionName { get; }
        bool IsLinkedAccountAutoCreated { get; }
    }
}
