namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    /// <summary>
    /// The translator's entitlement statuses, named as the translator sends them.
    /// </summary>
    public enum BankFeedEntitlementStatus
    {
        Unknown,
        Entitled,
        NotEntitled
    }
}
