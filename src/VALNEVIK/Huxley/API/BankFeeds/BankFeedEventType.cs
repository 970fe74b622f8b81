namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// Types of stored bank feed events besides the translator's balance statements.
    /// </summary>
    public static class BankFeedEventType
    {
        /// <summary>
        /// Events made from a bank feed import object.
        /// </summary>
        public const int EventTransaction = 2;

        /// <summary>
        /// Events made from an imported statement file.
        /// </summary>
        public const int Transactions = 3;
    }
}
