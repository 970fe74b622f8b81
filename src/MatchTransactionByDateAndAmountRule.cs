/*
 * Match rule that asks the repository for date-and-amount matches and appends each one to the
 * shared result list.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	public class MatchTransactionByDateAndAmountRule : IMatchTransactionRule
	{
        private readonly IMatchTransactionRepository repository;

        public MatchTransactionByDateAndAmountRule(IMatchTransactionRepository repository)
        {
            this.repository = repository;
        }

        public void Execute(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, ref System.Collections.Generic.IList<IMatchBankTransactionsWithJournalLines> matchedResult)
        {
            // The current results go to the repository along with the filter; every returned line
            // is appended, with no further filtering here.
            foreach(var matchedLine in repository.GetMatchTransactionByDateAndAmountRule(context, filter, matchedResult))
            {
                matchedResult.Add(matchedLine);
            }
        }
	}
}
