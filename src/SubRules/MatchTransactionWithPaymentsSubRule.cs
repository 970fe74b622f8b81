/*
 * Matches bank feed lines to customer or supplier payment journal lines. It first pairs lines by
 * amount and opposite credit flag, and keeps only the event types enabled in configuration whose
 * journal date is on or before the bank date. It then loads the invoice numbers for each payment
 * event from the repository and keeps a pair when the bank description contains one of those
 * invoice numbers or matches the contact's name. Contacts passed in at construction supply the
 * customer and supplier surname lists used in the name check.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities.General;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.SubRules
{
    public class MatchTransactionWithPaymentsSubRule : MatchTransactionSubRule
    {
        /// <summary>
        /// All contacts, both customers and suppliers; they are split by CardType each time
        /// MatchBankTransactions runs.
        /// </summary>
        private readonly List<CardEntity> _contacts;

        public MatchTransactionWithPaymentsSubRule(IAdapterContext context, IMatchTransactionRepository repository, ISAPICompanyFile companyFile, List<IBankFeedTransactionLine> unmatchedBankTransactions, List<IBankFeedMatchJournalLine> unmatchedJournalLines, List<CardEntity> contacts) : base(context, repository, companyFile, unmatchedBankTransactions, unmatchedJournalLines)
        {
            _contacts = contacts;
        }

        protected override List<MatchBankTransactionsWithJournalLines> MatchBankTransactions(IAdapterContext context, List<MatchBankTransactionsWithJournalLines> potentialMatchedLines)
        {
            // A null BusinessEventId becomes 0 here, and duplicate ids collapse, because several
            // pairs can share one payment event.
            var businessEventIds = potentialMatchedLines.Select(x => x.BusinessEventId.GetValueOrDefault()).Distinct().ToArray();

            // Credit bank lines are later checked against customer surnames and debit lines
            // against supplier surnames, matching the direction of payments received and payments
            // made.
            var allUniqueCustomerSurnames = MatchTransactionHelper.GetAllUniqueSurnames(_contacts.Where(contact => contact.CardType == (int)CardType.Customer));
            var allUniqueSupplierSurnames = MatchTransactionHelper.GetAllUniqueSurnames(_contacts.Where(contact => contact.CardType == (int)CardType.Supplier));

            // Each payment's invoice-number row is joined back to every candidate pair with that
            // event id, and its InvoiceNumbers are copied onto the result. The filter that follows
            // keeps a pair if either the invoice-number test or the name test passes. The results
            // carry no dates, because the date check has already been done.
            return _repository.GetInvoiceNumbersFromPayment(context, businessEventIds)
                   .Join(
                       potentialMatchedLines,
                       invoiceNumberFromPayment => (int?)invoiceNumberFromPayment.PaymentEventId,
                       paymentJournalLine => paymentJournalLine.BusinessEventId,
                       (x, y) => new MatchBankTransactionsWithJournalLines
                       {
                           InvoiceNumbers = x.InvoiceNumbers,
                           BankFeedTransactionId = y.BankFeedTransactionId,
                           JournalLineId = y.JournalLineId,
                           BankFeedTransactionDescription = y.BankFeedTransactionDescription,
                           IsIndividual = y.IsIndividual,
                           FirstName = y.FirstName,
                           Surname = y.Surname,
                           CompanyName = y.CompanyName,
                           BankFeedTransactionIsCredit = y.BankFeedTransactionIsCredit
                       }
                   )
                   .Where(item => MatchTransactionHelper.IsInvoiceNumberMatchedWithDescription(item.BankFeedTransactionDescription, item.InvoiceNumbers) ||
                                  MatchTransactionHelper.IsNameMatchedWithDescription(item.BankFeedTransactionDescription, item.BankFeedTransactionIsCredit ? allUniqueCustomerSurnames : allUniqueSupplierSurnames, item.IsIndividual, item.CompanyName, item.Surname, item.FirstName))
                   .ToList();
        }

        protected override List<MatchBankTransactionsWithJournalLines> GetPotentialMatchedLines(IList<IBankFeedTransactionLine> bankFeedTransactions, IList<IBankFeedMatchJournalLine> journalLines)
        {
            var allowedBusinessEventTypes = new List<BusinessEventOfType>();
            // Customer payments are allowed only when the invoice-number and customer-name rule is
            // enabled. Supplier payments below need their own bill-number setting.
            if (_companyFile.Application.ConfigurationSettings.IsMatchTransactionByInvoiceNumberAndCustomerNameRuleEnabled)
            {
                allowedBusinessEventTypes.Add(BusinessEventOfType.CustomerPayments);
            }
            if (_companyFile.Application.ConfigurationSettings.IsMatchTransactionByBillNumberAndSupplierNameRuleEnabled)
            {
                allowedBusinessEventTypes.Add(BusinessEventOfType.SupplierPayments);
            }
            // With both settings off, an empty list is returned. MatchBankTransactions then
            // receives no pairs, still calls the repository with an empty id array, and yields
            // nothing.
            if (allowedBusinessEventTypes.IsEmpty())
            {
                return new List<MatchBankTransactionsWithJournalLines>();
            }
            // Uses the same amount and opposite-credit join as the date rule, but also copies the
            // description, event, contact and direction fields that the later invoice and name
            // checks need. The filter keeps journal lines dated on or before the bank line; a null
            // journal date makes the comparison false, so that pair is dropped.
            return bankFeedTransactions
                .Join(
                    journalLines,
                    bankFeedTransaction => new { Amount = (decimal?)bankFeedTransaction.Amount, IsCredit = (bool?)bankFeedTransaction.IsCredit },
                    journalLine => new { journalLine.Amount, IsCredit = !journalLine.IsCredit },
                    (x, y) => new MatchBankTransactionsWithJournalLines
                    {
                        BankFeedTransactionId = x.BankFeedTransactionId,
                        BankFeedTransactionDate = x.Date,
                        BankFeedTransactionDescription = x.Description,
                        JournalLineId = y.JournalLineId,
                        JournalTransactionDateOccurred = y.Date,
                        JournalLineType = y.BusinessEventType,
                        BusinessEventId = y.BusinessEventId,
                        IsIndividual = y.IsIndividual,
                        FirstName = y.FirstName,
                        Surname = y.Surname,
                        CompanyName = y.CompanyName,
                        BankFeedTransactionIsCredit = x.IsCredit
                    })
                     .Where(x => allowedBusinessEventTypes.Contains(x.JournalLineType) && x.JournalTransactionDateOccurred <= x.BankFeedTransactionDate)
                     .ToList();
        }
    }
}
