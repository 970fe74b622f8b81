/*
 * Defines a business event by a read-only identifier and its type.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.Domain.LLBLGen.API
{
    public interface ISAPIBusinessEvent
    {
        int Id { get; }
        BusinessEventOfType BusinessEventType { get; }
    }
}
