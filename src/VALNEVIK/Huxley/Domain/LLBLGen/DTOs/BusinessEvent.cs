/*
 * Implements the business event contract as a settable object, adding setters to both properties.
 */
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class BusinessEvent : ISAPIBusinessEvent
    {
        public int Id { get; set; }
        public BusinessEventOfType BusinessEventType { get; set; }
    }
}
