/*
 * Contract for the reads that match bank feed transactions against the ledger. It covers bank and
 * journal lines still to be matched, pairing by settlement id, by date and amount or by transfer
 * events, open invoices and bills with their contacts, and the rules that propose matches.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IMatchTransactionRepository
    {
        /// <summary>
        /// The filter account's bank transactions in the status; without one, those still to be matched.
        /// </summary>
        IEnumerable<IBankFeedTransactionLine> GetBankTransactionLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, FeedTransactionStatus status = FeedTransactionStatus.PerfectMatch);

        IEnumerable<IBankFeedMatchJournalLine> GetUnmatchedJournalLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter);
        IEnumerable<CardEntity> GetContacts(IAdapterContext context);
        IEnumerable<IInvoiceNumbersFromPayment> GetInvoiceNumbersFromPayment(IAdapterContext context, int[] businessEventIds);
        /// <summary>
        /// matchedResult holds pairs already made; their bank transactions and journal lines are
        /// left out of the new pairs.
        /// </summary>
        IEnumerable<IMatchBankTransactionsWithJournalLines> GetMatchTransactionBySettlementIdRule(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, IList<IMatchBankTransactionsWithJournalLines> matchedResult, bool shouldFilterByDateRange);
        /// <summary>
        /// Takes the same matchedResult exclusion as the settlement id rule, so a later rule skips
        /// what an earlier one paired; it never narrows by the filter's dates.
        /// </summary>
        IEnumerable<IMatchBankTransactionsWithJournalLines> GetMatchTransactionByDateAndAmountRule(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, IList<IMatchBankTransactionsWithJournalLines> matchedResult);
        IEnumerable<IJournalLine> GetMatchedJournalLines(IAdapterContext context, int[] journalLineIds);
        /// <summary>
        /// Returns bank feed transaction ids, not journal line ids.
        /// </summary>
        IEnumerable<int> GetProposedTransactionsBasedOnRules(IAdapterContext context, int accountId, IBankFeedRule rule);
        IEnumerable<IMatchBankFeedTransactionsWithTransferEvents> GetMatchBankTransactionsWithTransferEvents(IAdapterContext context, IBankFeedsMatchTransactionWithTransferEventsFilter filter);
        IEnumerable<IBankFeedTransactionLine> GetAllUnmatchedBankTransactionLinesByDate(IAdapterContext context, DateTime? startDate, DateTime? endDate);
        IEnumerable<IBankFeedTransactionLine> GetAllUnmatchedBankTransactionLines(IAdapterContext context);
        /// <summary>
        /// Returns each card id once, only for cards with an open customer invoice that still has a
        /// balance due; the bills method below does the same for supplier bills.
        /// </summary>
        IEnumerable<int> GetCardsInOpenInvoices(IAdapterContext context, int accountId, int[] cardIds);
        IEnumerable<int> GetCardsInOpenBills(IAdapterContext context, int accountId, int[] cardIds);
        IEnumerable<IOpenBusinessEvent> GetOpenBusinessEvents(IAdapterContext context);
        IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> GetAllocatableBusinessEvents(IAdapterContext context, int[] transactionIds);
        /// <summary>
        /// Gives active rules that apply to all accounts or list this account; the next method
        /// gives only the active rules for all accounts.
        /// </summary>
        IEnumerable<BankFeedRuleEntity> GetMatchingRules(IAdapterContext context, int accountId);
        IEnumerable<BankFeedRuleEntity> GetMatchingRulesForAllTransactions(IAdapterContext context, int accountId);
        /// <summary>
        /// Returns rules by id whether active or not.
        /// </summary>
        IEnumerable<BankFeedRuleEntity> GetAllMatchRules(IAdapterContext context, int[] ruleIds);
    }
}
