/*
 * Runs the registered match rules in the order they were added, each appending to one shared
 * result list that later rules can read; with no rules the result is empty.
 */
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.API.BankFeeds;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	public class MatchTransactionEngine
	{
		private readonly IList<IMatchTransactionRule> rules = new List<IMatchTransactionRule>();

		public void AddRule(IMatchTransactionRule rule)
		{
			rules.Add(rule);
		}

		public IList<IMatchBankTransactionsWithJournalLines> Execute(IAdapterContext context, IBankFeedsMatchTransactionFilter filter)
		{
			IList<IMatchBankTransactionsWithJournalLines> matchedResult = new List<IMatchBankTransactionsWithJournalLines>();
			foreach (var rule in rules)
			{
				// The list is passed by ref, so a rule could replace the list the engine returns.
				rule.Execute(context, filter, ref matchedResult);
			}
			return matchedResult;
		}
	}
}
