// Stand-in for the platform's Service Bus client, as far as bank feeds call it.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities.AzureQueue
{
    public interface IIdentityServiceBusClient : IDisposable
    {
        void SendMessageBatch<T>(IEnumerable<T> messages);
    }
}
