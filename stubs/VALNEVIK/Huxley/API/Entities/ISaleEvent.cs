// Stand-in for the accounting engine's sale (invoice) contract.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ISaleEvent
    {
        int Id { get; }
        string EventId { get; }
        string Memo { get; set; }
        DateTime DateOccurred { get; set; }
        IDictionary<string, PropertyObject> Properties { get; }
    }
}
