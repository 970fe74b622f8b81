/*
 * Match rule that runs the repository's settlement id matching only when the filtered account is
 * the company file's default undeposited receipt account. It appends every returned match to the
 * shared result. A constructor flag, false by default, is passed through to the repository as its
 * date range filter option.
 */
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	public class MatchTransactionBySettlementIdRule : IMatchTransactionRule
	{
        private readonly IMatchTransactionRepository repository;
        private readonly ISAPICompanyFile companyFile;
        private readonly bool shouldFilterByDateRange;

        public MatchTransactionBySettlementIdRule(IMatchTransactionRepository repository, ISAPICompanyFile companyFile) : this(repository, companyFile, false)
        {}

        public MatchTransactionBySettlementIdRule(IMatchTransactionRepository repository, ISAPICompanyFile companyFile, bool shouldFilterByDateRange)
        {
            this.repository = repository;
            this.companyFile = companyFile;
            this.shouldFilterByDateRange = shouldFilterByDateRange;
        }
		
		/// Should only apply rule on selected account (Undeposited Receipt)
        private bool ShouldApplySettlementIdRule(IBankFeedsMatchTransactionFilter filter)
        {
            var undepositedReceiptAccount = companyFile.DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.UndepositedReceipt);
            // With no default undeposited receipt account, the rule never applies.
            if (undepositedReceiptAccount == null)
                return false;

            // Compares the default account's id with the filter's account id; for any other
            // account the rule adds nothing.
            return undepositedReceiptAccount.AccountId == filter.AccountId;
        }

        public void Execute(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, ref System.Collections.Generic.IList<IMatchBankTransactionsWithJournalLines> matchedResult)
        {
            if(ShouldApplySettlementIdRule(filter))
            {
                // The current results are handed to the repository with the filter and the date
                // range flag.
                foreach (var matchedLine in repository.GetMatchTransactionBySettlementIdRule(context, filter, matchedResult, shouldFilterByDateRange))
                {
                    matchedResult.Add(matchedLine);
                }
            }
        }
    }
}
