/*
 * Pairs bank feed lines with journal lines that have the same amount and opposite credit flag, and
 * keeps a pair only when both fall on the same calendar day. The base class's Execute calls
 * GetPotentialMatchedLines first and then MatchBankTransactions on that output, so the second
 * method only ever sees pairs the join has already produced.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.SubRules
{
    public class MatchTransactionByDateSubRule : MatchTransactionSubRule
    {
        public MatchTransactionByDateSubRule(IAdapterContext context, IMatchTransactionRepository repository, ISAPICompanyFile companyFile, List<IBankFeedTransactionLine> unmatchedBankTransactions, List<IBankFeedMatchJournalLine> unmatchedJournalLines) : base(context, repository, companyFile, unmatchedBankTransactions, unmatchedJournalLines)
        {
        }

        /// <summary>
        /// Date compares calendar days only, so a bank line at 09:00 and a journal line at 17:30 on
        /// the same day still match. A null journal date never equals a bank date, so such pairs
        /// are dropped. If one bank line shares amount, sign and day with two journal lines, both
        /// pairs are returned.
        /// </summary>
        protected override List<MatchBankTransactionsWithJournalLines> MatchBankTransactions(IAdapterContext context, List<MatchBankTransactionsWithJournalLines> potentialMatchedLines)
        {
            return potentialMatchedLines
                .Where(data => data.BankFeedTransactionDate.Date == data.JournalTransactionDateOccurred?.Date)
                .Select(result => new MatchBankTransactionsWithJournalLines
                {
                    BankFeedTransactionId = result.BankFeedTransactionId,
                    JournalLineId = result.JournalLineId
                })
                .ToList();
        }

        protected override List<MatchBankTransactionsWithJournalLines> GetPotentialMatchedLines(IList<IBankFeedTransactionLine> bankFeedTransactions, IList<IBankFeedMatchJournalLine> journalLines)
        {
            // The bank key is cast to nullable types so that the two anonymous keys have the same
            // shape and compare equal. The credit flag is inverted on the journal side, so a bank
            // credit of 100 pairs with a journal line of 100 whose IsCredit is false.
            return bankFeedTransactions
                .Join(
                    journalLines,
                    bankFeedTransaction => new { Amount = (decimal?)bankFeedTransaction.Amount, IsCredit = (bool?)bankFeedTransaction.IsCredit },
                    journalLine => new { journalLine.Amount, IsCredit = !journalLine.IsCredit },
                    (x, y) => new MatchBankTransactionsWithJournalLines
                    {
                        BankFeedTransactionId = x.BankFeedTransactionId,
                        BankFeedTransactionDate = x.Date,
                        JournalLineId = y.JournalLineId,
                        JournalTransactionDateOccurred = y.Date,
                    }
                )
                .ToList();
        }
    }
}
