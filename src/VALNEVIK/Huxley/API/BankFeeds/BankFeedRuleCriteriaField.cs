/*
 * The field a rule condition tests; IBankFeedRuleCondition holds it as an int.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public enum BankFeedRuleCriteriaField
    {
        Description = 1,
        Amount = 2
    }
}
