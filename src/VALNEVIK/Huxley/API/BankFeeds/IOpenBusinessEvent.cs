using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// An open customer invoice or supplier bill.
    /// </summary>
    public interface IOpenBusinessEvent
    {
        int BusinessEventId { get; }
        int CardId { get; }
        BusinessEventOfType EventType { get; }
        string BusinessEventDescription { get; }
        decimal BalanceDue { get; set; }
        DateTime DateOccurred { get; }
    }
}
