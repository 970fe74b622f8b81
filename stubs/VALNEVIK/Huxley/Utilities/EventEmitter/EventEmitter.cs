// Stand-in for the event emitter: it keeps the events it is given, so a caller can read them.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities.EventEmitter
{
    public class EventEmitter : IEventEmitter
    {
        public List<object> Events { get; } = new List<object>();

        public void EmitEvent<T>(IEvent<T> @event)
        {
            Events.Add(@event);
        }
    }
}
