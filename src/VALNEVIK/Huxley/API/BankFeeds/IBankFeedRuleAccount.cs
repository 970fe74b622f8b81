namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// An account whose bank transactions a rule applies to.
    /// </summary>
    public interface IBankFeedRuleAccount
    {
        int AccountId { get; }
    }
}
