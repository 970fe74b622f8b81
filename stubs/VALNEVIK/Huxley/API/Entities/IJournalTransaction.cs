// Stand-in for the accounting engine's journal transaction contract.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IJournalTransaction
    {
        IEnumerable<IJournalLine> JournalLines { get; }
        string EventIdentifier { get; }
        int? BusinessEventId { get; }
        DateTime? DatePosted { get; }
        DateTime? DateOccurred { get; }
        SourceJournalType JournalType { get; }
    }
}
