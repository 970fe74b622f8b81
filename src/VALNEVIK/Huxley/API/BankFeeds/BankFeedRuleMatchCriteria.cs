/*
 * How a rule condition compares its value; IBankFeedRuleCondition holds it as an int.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public enum BankFeedRuleMatchCriteria
    {
        Contains = 1,
        StartsWithOneOf = 2,
        EndssWithOneOf = 3,
        ContainsOneOf = 4
    }
}
