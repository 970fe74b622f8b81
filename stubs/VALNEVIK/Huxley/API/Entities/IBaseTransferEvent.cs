// Stand-in for the accounting engine's base of business events.
using System;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IBaseTransferEvent
    {
        int Id { get; }
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        string Memo { get; set; }
        int? BFCreationRuleId { get; set; }
    }
}
