/*
 * Pairs a payment event id with its invoice numbers. The list is null until set.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class InvoiceNumbersFromPayment : IInvoiceNumbersFromPayment
    {
        public int PaymentEventId { get; set; }
        public List<string> InvoiceNumbers { get; set; }
    }
}
