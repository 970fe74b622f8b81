using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    /// <summary>
    /// An account the user does not want suggested as the category of a bank transaction.
    /// </summary>
    public class CategorySuggestionDismissalEntity : IBankFeedCategorySuggestionDismissalPair, IRow
    {
        public int Id { get; set; }
        public int BankFeedTransactionId { get; set; }
        public int AccountId { get; set; }

        int IRow.RowId { get => Id; set => Id = value; }
    }
}
