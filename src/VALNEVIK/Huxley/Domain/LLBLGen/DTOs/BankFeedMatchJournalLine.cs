/*
 * Carries a journal line offered as a bank feed match, along with its business event and the name
 * details of the contact.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class BankFeedMatchJournalLine : IBankFeedMatchJournalLine
    {
        public int JournalLineId { get; set; }
        /// <summary>
        /// Amount, IsCredit, Date and BusinessEventId are nullable, so consumers must handle lines
        /// that lack these values.
        /// </summary>
        public decimal? Amount { get; set; }
        public bool? IsCredit { get; set; }
        public DateTime? Date { get; set; }
        public BusinessEventOfType BusinessEventType { get; set; }
        public int? BusinessEventId { get; set; }
        public bool IsIndividual { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string CompanyName { get; set; }
    }
}
