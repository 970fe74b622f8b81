/*
 * Payment details: the event type, an optional date, and the paid invoices or bills as concrete
 * PaymentTransaction objects.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IPaymentInfo
    {
        BusinessEventOfType BusinessEventType { get; }
        DateTime? DateOccurred { get; }
        IEnumerable<PaymentTransaction> PaymentTransactions { get; }
    }
}
