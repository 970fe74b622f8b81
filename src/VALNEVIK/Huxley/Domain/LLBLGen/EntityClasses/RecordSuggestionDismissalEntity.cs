using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    /// <summary>
    /// A business event the user does not want suggested for a bank transaction.
    /// </summary>
    public class RecordSuggestionDismissalEntity : IBankFeedRecordSuggestionDismissalPair, IRow
    {
        public int Id { get; set; }
        public int BankFeedTransactionId { get; set; }
        public int BusinessEventId { get; set; }

        int IRow.RowId { get => Id; set => Id = value; }
    }
}
