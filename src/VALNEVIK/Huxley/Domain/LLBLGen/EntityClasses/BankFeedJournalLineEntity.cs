/*
 * Stores the link between a bank feed transaction and a journal line as a row. It also carries an
 * optional loaded JournalLine entity.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedJournalLineEntity : IBankFeedJournalLine, IRow
    {
        public int Id { get; set; }
        public int BankFeedTransactionId { get; set; }
        public int JournalLineId { get; set; }
        public int MatchingType { get; set; }
        public JournalLineEntity JournalLine { get; set; }

        /// <summary>
        /// The interface view returns the same entity object, which is null if it was never loaded.
        /// </summary>
        IJournalLine IBankFeedJournalLine.JournalLine => JournalLine;
        int IRow.RowId { get => Id; set => Id = value; }
    }
}
