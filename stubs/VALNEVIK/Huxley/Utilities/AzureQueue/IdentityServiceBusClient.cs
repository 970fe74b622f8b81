// Stand-in for the platform's Service Bus client: no Service Bus runs here, so messages go to in-process queues.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.Utilities.AzureQueue
{
    /// <summary>
    /// Each message is sent as its JSON to the queue the settings name; <see cref="Queue"/> reads that queue.
    /// </summary>
    public class IdentityServiceBusClient : IIdentityServiceBusClient
    {
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<string>> Queues = new ConcurrentDictionary<string, ConcurrentQueue<string>>();
        private readonly ConcurrentQueue<string> _queue;
        private bool _closed;

        private IdentityServiceBusClient(string queueName)
        {
            _queue = Queue(queueName);
        }

        /// <summary>
        /// Null when there are no settings or they name no queue.
        /// </summary>
        public static IIdentityServiceBusClient Create(ServiceBusSettings settings)
        {
            return string.IsNullOrEmpty(settings?.QueueName) ? null : new IdentityServiceBusClient(settings.QueueName);
        }

        public static ConcurrentQueue<string> Queue(string queueName)
        {
            return Queues.GetOrAdd(queueName, name => new ConcurrentQueue<string>());
        }

        public void SendMessageBatch<T>(IEnumerable<T> messages)
        {
            if (_closed)
            {
                throw new ObjectDisposedException(nameof(IdentityServiceBusClient));
            }

            foreach (var message in messages)
            {
                _queue.Enqueue(JsonConvert.SerializeObject(message));
            }
        }

        public void Dispose()
        {
            _closed = true;
        }
    }
}
