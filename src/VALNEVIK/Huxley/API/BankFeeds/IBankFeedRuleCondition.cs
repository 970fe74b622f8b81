namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedRuleCondition
    {
        /// <summary>
        /// A BankFeedRuleCriteriaField value.
        /// </summary>
        int CriteriaField { get; }

        /// <summary>
        /// A BankFeedRuleMatchCriteria value.
        /// </summary>
        int CriteriaMatch { get; }

        string CriteriaValue { get; }
    }
}
