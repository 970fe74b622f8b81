/*
 * Match rule that narrows the repository's bank transaction lines and journal lines to those not
 * already in the result list. It then runs four sub-rules over them in a fixed order: refund,
 * payments, transfer, then date. Each sub-rule's matches are appended to the shared result.
 * Contacts are passed only to the refund and payments sub-rules.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.General;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.SubRules;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	public class MatchTransactionByDescriptionRule:IMatchTransactionRule
	{
		private readonly IMatchTransactionRepository _repository;
		private readonly ISAPICompanyFile _companyFile;

		public MatchTransactionByDescriptionRule(IMatchTransactionRepository repository, ISAPICompanyFile companyFile)
	    {
		    _repository = repository;
		    _companyFile = companyFile;
	    }

	    public void Execute(IAdapterContext context, IBankFeedsMatchTransactionFilter filter,
		    ref IList<IMatchBankTransactionsWithJournalLines> matchedResult)
	    {
		    if (context == null)
			    throw new ArgumentNullException(nameof(context));
		    if (filter == null)
			    throw new ArgumentNullException(nameof(filter));
		    // A missing account id is reported as an out-of-range filter rather than a null
		    // argument.
		    if (filter.AccountId == null)
			    throw new ArgumentOutOfRangeException(nameof(filter), "AccountId is required");
		    if (matchedResult == null)
			    throw new ArgumentNullException(nameof(matchedResult));

			// Ids already matched by earlier rules; bank transaction ids go in a hash set for fast
			// lookups, journal line ids in a list.
			var matchedBankFeedTransactionIds =
		        matchedResult.Select(item => item.BankFeedTransactionId).ToHashSet();
		    var matchedJournalLineIds = matchedResult.Select(item => item.JournalLineId).ToList();

		    //Get the unmatched bank transaction and journal line
		    var unmatchedBankTransactionLines = _repository
			    .GetBankTransactionLines(context, filter).Where(item => !matchedBankFeedTransactionIds.Contains(item.BankFeedTransactionId)).ToList();
		    //There is no unmatched bank transaction line, then return and don't do any further calculation
		    if (unmatchedBankTransactionLines.IsEmpty())
			    return;
			
		    // Journal lines are fetched only once unmatched bank lines remain, so an empty bank
		    // side saves this query.
		    var unmatchedJournalLines =
			    _repository.GetUnmatchedJournalLines(context, filter)
				    .Where(item => !matchedJournalLineIds.Contains(item.JournalLineId)).ToList();
		    //There is no unmatched journal line, then return and don't do any further calculation
		    if (unmatchedJournalLines.IsEmpty()) return;

		    var contacts = _repository.GetContacts(context).ToList();

		    // All four sub-rules receive the same unmatched lists, built once before any of them
		    // runs.
		    var subRules = new List<MatchTransactionSubRule>
		    {
			    new MatchTransactionWithRefundSubRule(context,_repository,_companyFile,unmatchedBankTransactionLines,unmatchedJournalLines, contacts),
			    new MatchTransactionWithPaymentsSubRule(context,_repository,_companyFile,unmatchedBankTransactionLines,unmatchedJournalLines, contacts),
			    new MatchTransactionWithTransferSubRule(context,_repository,_companyFile,unmatchedBankTransactionLines,unmatchedJournalLines),
			    new MatchTransactionByDateSubRule(context,_repository,_companyFile,unmatchedBankTransactionLines,unmatchedJournalLines)
		    };

		    foreach (var subRule in subRules)
		    {
			    // Matches from each sub-rule are added in list order, so within this rule refund
			    // matches come before payment, transfer and date matches.
			    matchedResult.AddRange(subRule.Execute());
		    }
	    }
	}
}
