/*
 * Describes a business event that still has a balance due, with its card, type, date and the name
 * details of the contact, for use as a match candidate.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class OpenBusinessEvent : IOpenBusinessEvent
    {
        public int BusinessEventId { get; set; }
        public int CardId { get; set; }
        public BusinessEventOfType EventType { get; set; }
        public string BusinessEventDescription { get; set; }
        public decimal BalanceDue { get; set; }
        public DateTime DateOccurred { get; set; }
        public bool IsIndividual { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string CompanyName { get; set; }
    }
}
