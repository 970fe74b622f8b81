/*
 * An adjustment to record: its event type, an optional account and date, and its lines as concrete
 * AdjustmentLine objects.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IAdjustment
    {
        BusinessEventOfType BusinessEventType { get; }
        int? AccountId { get; }
        DateTime? DateOccurred { get; }
        IEnumerable<AdjustmentLine> Lines { get; }
    }
}
