// Stand-in for the event emitter library's event envelope.
using System;

namespace VALNEVIK.Huxley.Utilities.EventEmitter
{
    public class EventDetails<T> : IEvent<T>
    {
        public string Type { get; set; }
        public string TriggeredBy { get; set; }
        public string PartitionKey { get; set; }
        public T Payload { get; set; }
        public string EventId { get; set; }
        public DateTime SentAt { get; set; }
    }
}
