namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedAccount
    {
        int Id { get; }

        int? AccountId { get; set; }

        /// <summary>
        /// The linked account as stored, before any change made to AccountId since it was read.
        /// </summary>
        int? AccountIdDbValue { get; }

        bool IsAccountIdChanged { get; }

        bool IsLinkedAccountAutoCreated { get; set; }

        string TranslatorAccountId { get; }

        string BankCurrencyCode { get; }

        string CountryCode { get; }
    }
}
