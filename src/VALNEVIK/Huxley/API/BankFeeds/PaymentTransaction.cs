namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// An invoice or bill paid by a bank transaction.
    /// </summary>
    public class PaymentTransaction
    {
        public int? Id { get; set; }
        public string EventId { get; set; }
        public int? CardId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? DiscountAmount { get; set; }
        public BankFeedMatchingType? MatchingType { get; set; }
    }
}
