/*
 * Pairs refund bank-feed transactions with receive-money and spend-money journal lines, then
 * narrows the pairs by linked invoice numbers, contact names and amounts. GetPotentialMatchedLines
 * builds candidate pairs of opposite credit direction where the journal line is no larger and no
 * later than the bank transaction, and builds none when the company file's refund-rule setting is
 * off. MatchBankTransactions attaches the invoice numbers the repository links to each payment
 * event and keeps pairs whose bank description names an invoice or contact. It returns
 * exact-amount pairs plus groups of journal lines under one invoice number that sum to one bank
 * amount.
 */
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Utilities.General;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.API.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.SubRules
{
    public class MatchTransactionWithRefundSubRule : MatchTransactionSubRule
    {
        /// <summary>
        /// Contacts whose customer and supplier card types supply the surname lists for name
        /// matching; the caller's list reference is kept, not copied.
        /// </summary>
        private readonly List<CardEntity> _contacts;

        /// <summary>Initializes a new instance of the MatchTransactionWithRefundSubRule class.</summary>
        public MatchTransactionWithRefundSubRule(IAdapterContext context, IMatchTransactionRepository repository, ISAPICompanyFile companyFile, List<IBankFeedTransactionLine> unmatchedBankTransactions, List<IBankFeedMatchJournalLine> unmatchedJournalLines, List<CardEntity> contacts) : base(context, repository, companyFile, unmatchedBankTransactions, unmatchedJournalLines)
        {
            _contacts = contacts;
        }

        /// <summary>Matchs the bank transactions.</summary>
        /// <param name="context">The context.</param>
        /// <param name="potentialMatchedLines">The potential matched lines.</param>
        protected override List<MatchBankTransactionsWithJournalLines> MatchBankTransactions(IAdapterContext context, List<MatchBankTransactionsWithJournalLines> potentialMatchedLines)
        {
            // Distinct sends each event id once, so a payment shared by several candidates is
            // looked up once.
            int[] businessEventIds = potentialMatchedLines.Select(x => x.BusinessEventId ?? 0).Distinct().ToArray();
            IEnumerable<IInvoiceNumbersFromPayment> invoiceNumbersFromPayment = _repository.GetInvoiceNumbersFromPayment(context, businessEventIds);

            // The filter below tries supplier surnames for credit bank transactions and customer
            // surnames for the rest.
            List<string> allUniqueCustomerSurnames =
                MatchTransactionHelper.GetAllUniqueSurnames(this._contacts.Where(contact => contact.CardType == (int)CardType.Customer));
            List<string> allUniqueSupplierSurnames =
                MatchTransactionHelper.GetAllUniqueSurnames(this._contacts.Where(contact => contact.CardType == (int)CardType.Supplier));

            // Joining on payment event id gives each candidate the invoice numbers of its payment;
            // a candidate whose event id the repository does not return is dropped, and one
            // returned twice appears twice.
            var filteredPotentialLines = invoiceNumbersFromPayment.Join(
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
                        BankFeedTransactionIsCredit = y.BankFeedTransactionIsCredit,
                        BankFeedTransactionAmount = y.BankFeedTransactionAmount,
                        JournalLineAmount = y.JournalLineAmount,
                        IsMatchedByRefundRule = true
                    })
                .Where(item =>
                    MatchTransactionHelper.IsInvoiceNumberMatchedWithDescription(item.BankFeedTransactionDescription, item.InvoiceNumbers)
                    ||
                    (MatchTransactionHelper.IsNameMatchedWithDescription(item.BankFeedTransactionDescription, item.BankFeedTransactionIsCredit ? allUniqueSupplierSurnames : allUniqueCustomerSurnames, item.IsIndividual, item.CompanyName, item.Surname, item.FirstName))
                ).ToList();

            // Only exact amounts qualify one-to-one, e.g. a 50.00 refund with a 50.00 journal
            // line, not with a 30.00 line.
            var matchingAmountPaymentLines = filteredPotentialLines.Where(item => item.BankFeedTransactionAmount == item.JournalLineAmount).ToList();
            var uniqueBankTransactionIds = matchingAmountPaymentLines.SelectUniqueKeys(item => item.BankFeedTransactionId);
            var uniqueJournalLineIds = matchingAmountPaymentLines.SelectUniqueKeys(item => item.JournalLineId);

            // A pair survives only when both its ids are among the keys SelectUniqueKeys returns,
            // so an id that fails that test drops every pair holding it.
            var resultPotentialMatchedLines = matchingAmountPaymentLines
                .Where(item => uniqueBankTransactionIds.Contains(item.BankFeedTransactionId) && uniqueJournalLineIds.Contains(item.JournalLineId))
                .ToList();

            // These sets keep the grouped pass below from reusing any bank transaction or journal
            // line already matched one-to-one.
            var matchedBankTransactionIds = resultPotentialMatchedLines.Select(item => item.BankFeedTransactionId).ToHashSet();
            var matchedJournalLineIds = resultPotentialMatchedLines.Select(item => item.JournalLineId).ToHashSet();

            // A bank transaction is split across journal lines only when none of its rows touches
            // a matched id, it has at least two rows, their invoice numbers reduce to exactly one
            // distinct value and the journal amounts sum to its amount. Example: a 100.00 refund
            // with lines of 60.00 and 40.00 under one invoice number is kept; lines of 60.00 and
            // 30.00, or two invoice numbers, are not. Rows without invoice numbers give zero
            // distinct values and fail.
            var duplicateInvoiceNumbersPaymentLines = filteredPotentialLines
                .Where(item => !matchedBankTransactionIds.Contains(item.BankFeedTransactionId) && !matchedJournalLineIds.Contains(item.JournalLineId))
                .GroupBy(item => item.BankFeedTransactionId)
                .Where(group => group.Count() > 1)
                .Where(group => group.SelectMany(t => t.InvoiceNumbers).Distinct().Count() == 1)
                .Where(group => group.Sum(t => t.JournalLineAmount) == group.FirstOrDefault()?.BankFeedTransactionAmount)
                .SelectMany(group => group)
                .ToList();

            // A journal line that more than one qualifying bank transaction sums to is left out
            // with every group that holds it, as the one-to-one pass leaves out shared partners.
            var uniqueGroupJournalLineIds = duplicateInvoiceNumbersPaymentLines.SelectUniqueKeys(item => item.JournalLineId);
            // A group is kept or dropped whole, so a bank transaction is never left partly split.
            duplicateInvoiceNumbersPaymentLines = duplicateInvoiceNumbersPaymentLines.GroupBy(item => item.BankFeedTransactionId)
                .Where(group => group.All(item => uniqueGroupJournalLineIds.Contains(item.JournalLineId)))
                .SelectMany(group => group)
                .ToList();

            // One-to-one pairs come first, then the grouped rows.
            return resultPotentialMatchedLines.Concat(duplicateInvoiceNumbersPaymentLines).ToList();
        }

        /// <summary>Gets the potential matched lines.</summary>
        /// <param name="bankFeedTransactions">The bank feed transactions.</param>
        /// <param name="journalLines">The journal lines.</param>
        protected override List<MatchBankTransactionsWithJournalLines> GetPotentialMatchedLines(IList<IBankFeedTransactionLine> bankFeedTransactions, IList<IBankFeedMatchJournalLine> journalLines)
        {
            // With the setting off this rule proposes no pairs.
            if (!_companyFile.Application.ConfigurationSettings.IsMatchTransactionByRefundRuleEnabled)
            {
                return new List<MatchBankTransactionsWithJournalLines>();
            }

            var allowedBusinessEventTypes = new List<BusinessEventOfType>{
                BusinessEventOfType.ReceiveMoney,
                BusinessEventOfType.SpendMoney
            };

            // Bank transactions the helper's refund check rejects never reach the join.
            var bankFeedTransactionsWithRefund = bankFeedTransactions.Where(transaction => MatchTransactionHelper.IsDescriptionContainsRefund(transaction.Description));
            var journalLinesFilteredByType = journalLines.Where(line => allowedBusinessEventTypes.Contains(line.BusinessEventType));

           // Each remaining bank transaction pairs with every journal line of opposite credit
           // direction; the bool? cast gives both anonymous keys one type, and a journal line with
           // null IsCredit negates to null and matches nothing. Pairs then need journal amount at
           // most the bank amount and journal date on or before the bank date.
           return bankFeedTransactionsWithRefund
                .Join(
                    journalLinesFilteredByType,
                    bankFeedTransaction => new { IsCredit = (bool?)bankFeedTransaction.IsCredit },
                    journalLine => new { IsCredit = !journalLine.IsCredit },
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
                        BankFeedTransactionIsCredit = x.IsCredit,
                        BankFeedTransactionAmount = x.Amount,
                        JournalLineAmount = y.Amount
                    }
                ).Where(transaction => transaction.JournalLineAmount <= transaction.BankFeedTransactionAmount && transaction.JournalTransactionDateOccurred <= transaction.BankFeedTransactionDate)
                .ToList();
        }
    }
}
