/*
 * A payment event's id together with the invoice numbers listed for it.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IInvoiceNumbersFromPayment
    {
        int PaymentEventId { get; }
        List<string> InvoiceNumbers { get; }
    }
}
