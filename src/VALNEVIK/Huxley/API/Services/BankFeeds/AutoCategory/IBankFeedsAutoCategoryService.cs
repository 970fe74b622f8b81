/*
 * A disposable service that can send auto category events in two ways.
 */
using System;

namespace VALNEVIK.Huxley.API.Services.BankFeeds.AutoCategory
{
    public interface IBankFeedsAutoCategoryService : IDisposable
    {
        void SendAutoCategoryEvents();

        void SendAutoCategoryEventsToServiceBusQueue();
    }
}
