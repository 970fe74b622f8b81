namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// The values are the rule types stored on a rule.
    /// </summary>
    public enum BankFeedRuleType
    {
        Invoice = 1,
        Bill = 2,
        Spending = 3,
        Receipt = 4
    }
}
