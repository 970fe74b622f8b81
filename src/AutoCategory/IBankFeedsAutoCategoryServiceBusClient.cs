/*
 * Contract for a disposable client that sends bank-feed auto-category messages in batches and
 * returns nothing to the caller.
 */
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.AutoCategory
{
    public interface IBankFeedsAutoCategoryServiceBusClient : IDisposable
    {
        void SendMessageBatch(IEnumerable<BankFeedsAutoCategoryMessage> messages);
    }
}
