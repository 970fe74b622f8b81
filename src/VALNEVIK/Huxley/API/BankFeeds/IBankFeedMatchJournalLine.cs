using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// A journal line of the account that no bank transaction is linked to yet, with its event's contact.
    /// </summary>
    public interface IBankFeedMatchJournalLine
    {
        int JournalLineId { get; }
        decimal? Amount { get; }
        bool? IsCredit { get; }
        DateTime? Date { get; }
        BusinessEventOfType BusinessEventType { get; }
        int? BusinessEventId { get; }
        bool IsIndividual { get; }
        string FirstName { get; }
        string Surname { get; }
        string CompanyName { get; }
    }
}
