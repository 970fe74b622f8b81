// Stand-in for the event emitter library's event envelope contract.
namespace VALNEVIK.Huxley.Utilities.EventEmitter
{
    public interface IEvent<T>
    {
        string EventId { get; }
        string Type { get; }
        T Payload { get; }
    }
}
