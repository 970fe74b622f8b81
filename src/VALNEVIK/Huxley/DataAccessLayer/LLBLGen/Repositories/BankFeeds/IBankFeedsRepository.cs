using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IBankFeedsRepository
    {
        ISAPIBankFeedEvent GetNewBankFeedEvent();

        ISAPIBankFeedTransaction GetNewBankFeedTransaction();

        /// <summary>
        /// Saves the events and the transactions added to them; each event gets its id on Commit.
        /// </summary>
        void AddBankFeedEventWithTransactions(IAdapterContext context, IEnumerable<ISAPIBankFeedEvent> bankFeedEvents);
    }
}
