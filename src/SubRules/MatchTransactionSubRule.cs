/*
 * Base class for the matching sub-rules, holding the context, repository and company file together
 * with two unmatched lists that it changes in place. Execute builds candidate pairs from the
 * current lists, lets the subclass filter them, and then deletes every matched bank line and
 * journal line from those same lists. Because the lists are shared by reference, another holder of
 * the same list objects sees only the lines that are still unmatched after this rule has run.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.SubRules
{
    public abstract class MatchTransactionSubRule
    {
        protected readonly IAdapterContext _context;
        protected readonly IMatchTransactionRepository _repository;
        protected readonly ISAPICompanyFile _companyFile;
        protected List<IBankFeedTransactionLine> _unmatchedBankTransactions;
        protected List<IBankFeedMatchJournalLine> _unmatchedJournalLines;

        public MatchTransactionSubRule(
            IAdapterContext context,
            IMatchTransactionRepository repository,
            ISAPICompanyFile companyFile,
            List<IBankFeedTransactionLine> unmatchedBankTransactions,
            List<IBankFeedMatchJournalLine> unmatchedJournalLines)
        {
            _context = context;
            _repository = repository;
            _companyFile = companyFile;
            _unmatchedBankTransactions = unmatchedBankTransactions;
            _unmatchedJournalLines = unmatchedJournalLines;
        }

        protected abstract List<MatchBankTransactionsWithJournalLines> MatchBankTransactions(IAdapterContext context, List<MatchBankTransactionsWithJournalLines> potentialMatchedLines);

        protected abstract List<MatchBankTransactionsWithJournalLines> GetPotentialMatchedLines(IList<IBankFeedTransactionLine> bankFeedTransactions, IList<IBankFeedMatchJournalLine> journalLines);

        /// <summary>
        /// The steps must run in this order, because the candidates are read from the lists before
        /// RemoveMatchedRecords shrinks them. The list that is returned is the same one used for
        /// removal.
        /// </summary>
        public List<MatchBankTransactionsWithJournalLines> Execute()
        {
            var potentialMatchedLines = GetPotentialMatchedLines(_unmatchedBankTransactions, _unmatchedJournalLines);
            var matchedResults = MatchBankTransactions(_context, potentialMatchedLines);
            RemoveMatchedRecords(matchedResults);
            return matchedResults;
        }

        /// <summary>
        /// A line is removed if its id appears in any result. Each line is checked against the
        /// whole result list, so one bank line that matched several journal lines is removed once,
        /// and all of those journal lines are removed too.
        /// </summary>
        private void RemoveMatchedRecords(IList<MatchBankTransactionsWithJournalLines> matchedResults)
        {
            _unmatchedBankTransactions.RemoveAll(transaction => matchedResults.Any(result => result.BankFeedTransactionId == transaction.BankFeedTransactionId));
            _unmatchedJournalLines.RemoveAll(journalLine => matchedResults.Any(result => result.JournalLineId == journalLine.JournalLineId));
        }
    }
}
