using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IBankFeedAccountRepository
    {
        ISAPIBankFeedAccount GetNewBankFeedAccount();

        IEnumerable<IBankFeedAccount> GetBankFeedAccountsByAccountIds(IAdapterContext context, int[] accountIds);

        /// <summary>
        /// Inserts a new feed account or saves the changes of a stored one.
        /// </summary>
        void AddBankFeedAccount(IAdapterContext context, ISAPIBankFeedAccount bankFeedAccount);
    }
}
