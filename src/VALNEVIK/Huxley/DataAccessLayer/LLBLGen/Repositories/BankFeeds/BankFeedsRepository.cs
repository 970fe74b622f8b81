using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class BankFeedsRepository : IBankFeedsRepository
    {
        public ISAPIBankFeedEvent GetNewBankFeedEvent()
        {
            return new BankFeedEventEntity();
        }

        public ISAPIBankFeedTransaction GetNewBankFeedTransaction()
        {
            return new BankFeedTransactionEntity();
        }

        public void AddBankFeedEventWithTransactions(IAdapterContext context, IEnumerable<ISAPIBankFeedEvent> bankFeedEvents)
        {
            var events = bankFeedEvents.Cast<BankFeedEventEntity>().ToList();
            context.Write(database => events.ForEach(bankFeedEvent =>
            {
                database.Save(bankFeedEvent);
                bankFeedEvent.BankFeedTransactions.ForEach(transaction =>
                {
                    transaction.BankFeedEventId = bankFeedEvent.Id;
                    database.Save(transaction);
                });
            }));
        }
    }
}
