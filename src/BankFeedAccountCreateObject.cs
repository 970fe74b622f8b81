using VALNEVIK.Huxley.API.Services.BankFeeds;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    /// <summary>
    /// Implements DTO for SAPIBankFeedAccount, create a new one when there is no matched BankFeedAccount exist
    /// Allow client to pass in BankFeedAccount information
    /// </summary>
    public class BankFeedAccountCreateObject : IBankFeedAccountCreateObject
    {
        public string FeedId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Number { get; set; }
        public string BSB { get; set; }
        public string Currency { get; set; }
        public string Country { get; set; }
        public string InstitutionName { get; set; }
        /// <summary>
        /// Copied onto the new bank feed account only by the create-object overload of
        /// ToNewBankFeedAccount.
        /// </summary>
        public bool IsLinkedAccountAutoCreated { get; set; }
    }
}
