/*
 * A matching rule applies a filter within an adapter context and writes to the matched-result
 * list. The list is passed by ref, so an implementation may replace it as well as change it.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public interface IMatchTransactionRule
    {
      void Execute(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, ref IList<IMatchBankTransactionsWithJournalLines> matchedResult);

    }
}
