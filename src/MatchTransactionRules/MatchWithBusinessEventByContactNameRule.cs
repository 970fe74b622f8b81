/*
 * Pairs unmatched bank feed transactions with open invoices or bills by finding a contact's name
 * in the transaction description. For each side that is switched on in configuration, open events
 * of one type are joined to their contacts and grouped under a name that MatchTransactionHelper
 * picks. Each transaction whose description matches exactly one of those names is grouped under
 * that name too. Names are then paired only as one event to one transaction, one to many, or many
 * to one, with amount and date checks. Credits go against invoices and debits against bills.
 * CalculateAmountToAllocate later sets how much of each returned pair to allocate.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.MatchTransactionRules
{
    public class MatchWithBusinessEventByContactNameRule : MatchBankTransactionBaseRule
    {
        /// <summary>
        /// Holds contacts of every card type; the join in
        /// GetBusinessEventsWithContactByBusinessEventType uses all of them, while the card-type
        /// filters only limit which surnames count as unique.
        /// </summary>
        private readonly List<CardEntity> _contacts;

        public MatchWithBusinessEventByContactNameRule(List<IOpenBusinessEvent> openBusinessEvents,
            List<IBankFeedTransactionLine> unmatchedBankTransactions, IHuxleyConfigurationSettings huxleyConfigurationSettings, List<CardEntity> contacts)
            : base(openBusinessEvents, unmatchedBankTransactions, huxleyConfigurationSettings)
        {
            _contacts = contacts;
        }

        /// <summary>
        /// Updates each item in place and returns nothing, so it only has an effect on pairs
        /// already built by MatchTransactionsWithBusinessEvents.
        /// </summary>
        public override void CalculateAmountToAllocate(List<IMatchBankTransactionWithAllocatableBusinessEvent> bankTransactionWithBusinessEvents)
        {
            bankTransactionWithBusinessEvents.ForEach(matchedTransaction =>
            {
                matchedTransaction.AmountToAllocate = CalculateAmountToAllocateByContactName(matchedTransaction);
            });
        }

        /// <summary>
        /// Takes the smaller of balance due and transaction amount. For example, balance 500 and
        /// amount 200 gives 200, while balance 80 and amount 100 gives 80; when they are equal, the
        /// transaction amount is used.
        /// </summary>
        private static decimal CalculateAmountToAllocateByContactName(IMatchBankTransactionWithAllocatableBusinessEvent matchedTransaction)
        {
            return matchedTransaction.BalanceDue >= matchedTransaction.BankFeedTransactionAmount ?
                matchedTransaction.BankFeedTransactionAmount :
                matchedTransaction.BalanceDue;
        }

        public override List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchTransactionsWithBusinessEvents()
        {
            var matchWithBusinessEventDetails = new List<IMatchBankTransactionWithAllocatableBusinessEvent>();

            // Invoice pairs come first in the list, then bill pairs. Turning a flag off leaves
            // that side out, and with both off the list is empty. Since one side takes only
            // credits and the other only debits, a transaction can't be paired on both sides.
            if (HuxleyConfigurationSettings.IsMatchTransactionByInvoiceNumberAndCustomerNameRuleEnabled)
            {
                matchWithBusinessEventDetails.AddRange(MatchBankTransactionWithInvoices());
            }
            if (HuxleyConfigurationSettings.IsMatchTransactionByBillNumberAndSupplierNameRuleEnabled)
            {
                matchWithBusinessEventDetails.AddRange(MatchBankTransactionWithBills());
            }
            return matchWithBusinessEventDetails;
        }

        private List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchBankTransactionWithBills()
        {
            // Debits are the payments that can settle supplier bills.
            var debitTransactions = UnmatchedBankTransactions.Where(t => !t.IsCredit).ToList();
            // Supplier contacts are used only to work out unique surnames; events are still joined
            // against every contact.
            var allContactsForBill = _contacts.Where((c) => c.CardType == (int)CardType.Supplier);
            var billEvents = GetBusinessEventsWithContactByBusinessEventType(BusinessEventOfType.BillFull);
            var allUniqueSurnamesInBill = MatchTransactionHelper.GetAllUniqueSurnames(allContactsForBill);
            var eventsByContactNamesInBill = GetBusinessEventsByContactName(billEvents, allUniqueSurnamesInBill);
            var billTransactionsByContactName = GetBankTransactionsByContactName(eventsByContactNamesInBill, debitTransactions);
            return MatchBankTransactionWithBusinessEvents(eventsByContactNamesInBill, billTransactionsByContactName);
        }

        private List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchBankTransactionWithInvoices()
        {
            var creditTransactions = UnmatchedBankTransactions.Where(t => t.IsCredit).ToList();
            var allContactsForInvoice = _contacts.Where((c) => c.CardType == (int)CardType.Customer);
            var invoiceEvents = GetBusinessEventsWithContactByBusinessEventType(BusinessEventOfType.InvoiceFull);
            List<string> allUniqueSurnamesInInvoice = MatchTransactionHelper.GetAllUniqueSurnames(allContactsForInvoice);
            Dictionary<string, List<OpenBusinessEvent>> eventsByContactNamesInInvoice = GetBusinessEventsByContactName(invoiceEvents, allUniqueSurnamesInInvoice);
            Dictionary<string, List<IBankFeedTransactionLine>> invoiceTransactionsByContactName = GetBankTransactionsByContactName(eventsByContactNamesInInvoice, creditTransactions);
            return MatchBankTransactionWithBusinessEvents(eventsByContactNamesInInvoice, invoiceTransactionsByContactName);
        }

        /// <summary>
        /// Works only from names that have events, so names with no matching transaction are
        /// skipped. Names with many events and many transactions produce no pairs, because the
        /// split between them would be ambiguous.
        /// </summary>
        private static List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchBankTransactionWithBusinessEvents(
            Dictionary<string, List<OpenBusinessEvent>> businessEventsByContactName,
            Dictionary<string, List<IBankFeedTransactionLine>> bankTransactionsByContactName)
        {
            var transactionWithEvents = new List<IMatchBankTransactionWithAllocatableBusinessEvent>();

            foreach (string contactName in businessEventsByContactName.Keys)
            {
                var noOfBusinessEvent = businessEventsByContactName[contactName].Count;
                // TryGetValue is needed because a name can have events but no transaction filed
                // under it.
                var noOfBankTransaction = bankTransactionsByContactName.TryGetValue(contactName, out var contactTransactions) ? contactTransactions.Count : 0;

                if (noOfBusinessEvent == 1 && noOfBankTransaction == 1)
                {
                    var businessEvent = businessEventsByContactName[contactName][0];
                    var bankTransaction = bankTransactionsByContactName[contactName][0];

                    // A single payment may be smaller than the balance (a part payment), but the
                    // event must not be dated after the transaction. For example, balance 500 and
                    // amount 200 give a pair, and 200 is allocated later.
                    if (businessEvent.BalanceDue >= bankTransaction.Amount && businessEvent.DateOccurred <= bankTransaction.Date)
                    {
                        transactionWithEvents.Add(GetTransactionEvents(bankTransaction, businessEvent));
                    }
                }
                else if (noOfBusinessEvent == 1 && noOfBankTransaction > 1)
                {
                    var businessEvent = businessEventsByContactName[contactName][0];
                    var transactions = bankTransactionsByContactName[contactName];
                    var totalAmountOfTransactions = transactions.Sum((t) => t.Amount);
                    // The instalments must add up exactly to the balance, and none may be dated
                    // before the event. For example, balance 300 with payments of 100 and 200
                    // gives two pairs on the same event, allocated 100 and 200.
                    if (businessEvent.BalanceDue == totalAmountOfTransactions && transactions.All((bankTransaction) => businessEvent.DateOccurred <= bankTransaction.Date))
                    {
                        foreach (var bankTransaction in transactions)
                        {
                            transactionWithEvents.Add(GetTransactionEvents(bankTransaction, businessEvent));
                        }
                    }
                }
                else if (noOfBusinessEvent > 1 && noOfBankTransaction == 1)
                {
                    var businessEvents = businessEventsByContactName[contactName];
                    var bankTransaction = bankTransactionsByContactName[contactName][0];
                    var totalAmountOfEvents = businessEvents.Sum((businessEvent) => businessEvent.BalanceDue);
                    // One payment covering several events must equal their combined balance
                    // exactly. For example, events of 120 and 80 with a payment of 200 give two
                    // pairs, allocated 120 and 80, because each pair takes the smaller of its own
                    // balance and 200.
                    if (totalAmountOfEvents == bankTransaction.Amount && businessEvents.All((businessEvent) => businessEvent.DateOccurred <= bankTransaction.Date))
                    {
                        foreach (var businessEvent in businessEvents)
                        {
                            transactionWithEvents.Add(GetTransactionEvents(bankTransaction, businessEvent));
                        }
                    }
                }
            }
            return transactionWithEvents;
        }

        private List<OpenBusinessEvent> GetBusinessEventsWithContactByBusinessEventType(BusinessEventOfType businessEventType)
        {
            // This is an inner join on CardId against RecordId, so an event whose card isn't among
            // the contacts is dropped. The contact's Name2 becomes FirstName and Name becomes
            // Surname, so name matching can use contact details that the event itself lacks.
            return OpenBusinessEvents
                .Join(_contacts, openedBusinessEvent => openedBusinessEvent.CardId,
                    contact => contact.RecordId,
                    (openedBusinessEvent, contact) => new
                    {
                        openedBusinessEvent,
                        contact
                    }).Where(a => a.openedBusinessEvent.EventType == businessEventType)
                .Select(a => new OpenBusinessEvent
                {
                    BusinessEventId = a.openedBusinessEvent.BusinessEventId,
                    CardId = a.openedBusinessEvent.CardId,
                    EventType = a.openedBusinessEvent.EventType,
                    BusinessEventDescription = a.openedBusinessEvent.BusinessEventDescription,
                    BalanceDue = a.openedBusinessEvent.BalanceDue,
                    FirstName = a.contact.Name2,
                    Surname = a.contact.Name,
                    CompanyName = a.contact.CompanyName,
                    IsIndividual = a.contact.IsIndividual,
                    DateOccurred = a.openedBusinessEvent.DateOccurred
                }).ToList();
        }

        /// <summary>
        /// Keys in the result always come from the event dictionary, so the lookups in
        /// MatchBankTransactionWithBusinessEvents line up with the event groups.
        /// </summary>
        private Dictionary<string, List<IBankFeedTransactionLine>> GetBankTransactionsByContactName(Dictionary<string, List<OpenBusinessEvent>> businessEventsByContactName, List<IBankFeedTransactionLine> unMatchedBankTransactions)
        {
            var bankTransactionsByContactName = new Dictionary<string, List<IBankFeedTransactionLine>>();
            foreach (var bankTransaction in unMatchedBankTransactions)
            {
                // An empty name is only a placeholder here; it is used only when exactly one real
                // name matched.
                var matchedContactName = "";
                var matchedNameCount = 0;
                foreach (var contactName in businessEventsByContactName.Keys)
                {
                    // Once a second name has matched, the transaction is already ambiguous, so the
                    // rest of the names need not be checked.
                    if (matchedNameCount > 1)
                    {
                        break;
                    }
                    if (MatchTransactionHelper.IsNameMatched(bankTransaction.Description, contactName))
                    {
                        matchedContactName = contactName;
                        matchedNameCount++;
                    }
                }

                // Transactions that match no name, or two or more names, are left out. For
                // example, a description that matches both a "Smith" key and a "Jones" key is not
                // grouped under either.
                if (matchedNameCount == 1)
                {
                    if (!bankTransactionsByContactName.ContainsKey(matchedContactName))
                    {
                        bankTransactionsByContactName[matchedContactName] = new List<IBankFeedTransactionLine>();
                    }
                    bankTransactionsByContactName[matchedContactName].Add(bankTransaction);
                }
            }
            return bankTransactionsByContactName;
        }

        private static Dictionary<string, List<OpenBusinessEvent>> GetBusinessEventsByContactName(List<OpenBusinessEvent> businessEvents,
            List<string> allUniqueSurnames)
        {
            var businessEventsByContactName = new Dictionary<string, List<OpenBusinessEvent>>();

            // Events whose chosen name is blank or whitespace are dropped. Events from different
            // contacts that get the same chosen name share one group, so they are counted together
            // in the pairing rules.
            businessEvents.Select(businessEvent => new
            {
                ContactNameToMatch = MatchTransactionHelper.GetValidNameToMatch(allUniqueSurnames, businessEvent.IsIndividual, businessEvent.CompanyName,
                    businessEvent.Surname, businessEvent.FirstName),
                BusinessEvent = businessEvent
            })
                .Where((item) => !string.IsNullOrWhiteSpace(item.ContactNameToMatch)).ForEach((item) =>
                {
                    if (!businessEventsByContactName.ContainsKey(item.ContactNameToMatch))
                    {
                        businessEventsByContactName[item.ContactNameToMatch] = new List<OpenBusinessEvent>();
                    }
                    businessEventsByContactName[item.ContactNameToMatch].Add(item.BusinessEvent);
                });

            return businessEventsByContactName;
        }

        /// <summary>
        /// AmountToAllocate is left unset here; CalculateAmountToAllocate fills it in later.
        /// TextField adds a "Payment; " prefix to the bank description.
        /// </summary>
        private static MatchBankTransactionWithAllocatableBusinessEvent GetTransactionEvents(
            IBankFeedTransactionLine bankTransaction, OpenBusinessEvent businessEvent)
        {
            return new MatchBankTransactionWithAllocatableBusinessEvent
            {
                BankFeedTransactionId = bankTransaction.BankFeedTransactionId,
                BankFeedTransactionAmount = bankTransaction.Amount,
                BankFeedTransactionDescription = bankTransaction.Description,
                BusinessEventId = businessEvent.BusinessEventId,
                BusinessEventDescription = businessEvent.BusinessEventDescription,
                EventType = businessEvent.EventType,
                BalanceDue = businessEvent.BalanceDue,
                IsCredit = bankTransaction.IsCredit,
                CardId = businessEvent.CardId,
                TextField = $"Payment; {bankTransaction.Description}",
                BankFeedTransactionDate = bankTransaction.Date,
            };
        }
    }
}
