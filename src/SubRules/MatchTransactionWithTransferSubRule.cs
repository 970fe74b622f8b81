/*
 * Transfer-matching sub-rule. It pairs bank feed transactions whose description mentions a money
 * transfer with Transfer journal lines that have the same amount, the opposite credit side and a
 * date on or before the bank transaction. GetPotentialMatchedLines does the pairing, and returns
 * nothing when the company file's configuration disables the available-information matching rule.
 * MatchBankTransactions then reduces each pair to just its two ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.VersionIndependent.Utilities;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.SubRules
{
    public class MatchTransactionWithTransferSubRule : MatchTransactionSubRule
    {
        public MatchTransactionWithTransferSubRule(IAdapterContext context, IMatchTransactionRepository repository,
            ISAPICompanyFile companyFile, List<IBankFeedTransactionLine> unmatchedBankTransactions,
            List<IBankFeedMatchJournalLine> unmatchedJournalLines) :
            base(context, repository, companyFile, unmatchedBankTransactions, unmatchedJournalLines)
        {
        }

        protected override List<MatchBankTransactionsWithJournalLines> MatchBankTransactions(IAdapterContext context,
            List<MatchBankTransactionsWithJournalLines> potentialMatchedLines)
        {
            // Keeps every candidate but copies only the transaction and journal line ids, dropping
            // the type and dates used for filtering.
            return
                potentialMatchedLines.Select(result =>
                    new MatchBankTransactionsWithJournalLines
                    {
                        BankFeedTransactionId = result.BankFeedTransactionId,
                        JournalLineId = result.JournalLineId
                    }).ToList();
        }

        protected override List<MatchBankTransactionsWithJournalLines> GetPotentialMatchedLines(
            IList<IBankFeedTransactionLine> bankFeedTransactions, IList<IBankFeedMatchJournalLine> journalLines)
        {
            // With the setting disabled, the empty list means this sub-rule matches nothing.
            if (!_companyFile.Application.ConfigurationSettings.IsMatchTransactionByAvailableInformationRuleEnabled)
                return new List<MatchBankTransactionsWithJournalLines>();

            var allowedBusinessEventTypes = new List<BusinessEventOfType> {BusinessEventOfType.Transfer};

            // Join keys are anonymous types compared field by field, so both sides use decimal?
            // and bool? and the journal side's flag is negated. A bank debit of 100 (IsCredit
            // false) therefore pairs with a journal line of 100 whose IsCredit is true. Each bank
            // transaction pairs with every such journal line, so one transaction can yield several
            // candidates. Type and date are filtered only after the join, and a journal line dated
            // later than the bank transaction is dropped.
            return bankFeedTransactions.Where(transaction =>
                    MatchTransactionHelper.IsDescriptionContainsTransferMoney(transaction.Description))
                .Join(journalLines,
                    bankFeedTransaction => new {Amount = (decimal?) bankFeedTransaction.Amount, IsCredit = (bool?) bankFeedTransaction.IsCredit},
                    journalLine => new {journalLine.Amount, IsCredit = !journalLine.IsCredit},
                    (x, y) => new MatchBankTransactionsWithJournalLines
                    {
                        BankFeedTransactionId = x.BankFeedTransactionId,
                        JournalLineId = y.JournalLineId,
                        JournalLineType = y.BusinessEventType,
                        BankFeedTransactionDate = x.Date,
                        JournalTransactionDateOccurred = y.Date
                    }).Where(transaction => allowedBusinessEventTypes.Contains(transaction.JournalLineType) &&
                                            transaction.JournalTransactionDateOccurred <= transaction.BankFeedTransactionDate)
                .ToList();
        }
    }
}
