// Stand-in for the event emitter library's emitter contract.
namespace VALNEVIK.Huxley.Utilities.EventEmitter
{
    public interface IEventEmitter
    {
        void EmitEvent<T>(IEvent<T> @event);
    }
}
