/*
 * Bundles every result set a bank feed matching pass produces into one object. None of the
 * properties has an initializer, so each collection stays null until it is assigned.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class BankFeedMatchTransactions : IBankFeedMatchTransactions
    {
        public IEnumerable<IBankFeedTransactionLine> BankTransactionLines { get; set; }
        public IEnumerable<IMatchBankTransactionsWithJournalLines> MatchBankTransactionsWithJournalLines { get; set; }
        public IEnumerable<IJournalLine> JournalLines { get; set; }
        public IEnumerable<IBankFeedMatchProposedLine> MatchBankTransactionsProposedFromRule { get; set; }
        public IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> MatchBankTransactionsWithAllocatableBusinessEvents { get; set; }
        public IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> MatchMultiBankTransactionsToCreateTransfer { get; set; }
        /// <summary>
        /// This property is a List, unlike the IEnumerable properties beside it, so holders can add
        /// approved lines to it in place.
        /// </summary>
        public List<IBankFeedJournalLine> ApprovedBankFeedJournalLines { get; set; }
    }
}
