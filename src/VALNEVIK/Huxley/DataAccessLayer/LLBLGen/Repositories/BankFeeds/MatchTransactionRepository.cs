using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class MatchTransactionRepository : IMatchTransactionRepository
    {
        public IEnumerable<IBankFeedTransactionLine> GetBankTransactionLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, FeedTransactionStatus status = FeedTransactionStatus.PerfectMatch)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IBankFeedMatchJournalLine> GetUnmatchedJournalLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<CardEntity> GetContacts(IAdapterContext context)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IInvoiceNumbersFromPayment> GetInvoiceNumbersFromPayment(IAdapterContext context, int[] businessEventIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IMatchBankTransactionsWithJournalLines> GetMatchTransactionBySettlementIdRule(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, IList<IMatchBankTransactionsWithJournalLines> matchedResult, bool shouldFilterByDateRange)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IMatchBankTransactionsWithJournalLines> GetMatchTransactionByDateAndAmountRule(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, IList<IMatchBankTransactionsWithJournalLines> matchedResult)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IJournalLine> GetMatchedJournalLines(IAdapterContext context, int[] journalLineIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<int> GetProposedTransactionsBasedOnRules(IAdapterContext context, int accountId, IBankFeedRule rule)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IMatchBankFeedTransactionsWithTransferEvents> GetMatchBankTransactionsWithTransferEvents(IAdapterContext context, IBankFeedsMatchTransactionWithTransferEventsFilter filter)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IBankFeedTransactionLine> GetAllUnmatchedBankTransactionLinesByDate(IAdapterContext context, DateTime? startDate, DateTime? endDate)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IBankFeedTransactionLine> GetAllUnmatchedBankTransactionLines(IAdapterContext context)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<int> GetCardsInOpenInvoices(IAdapterContext context, int accountId, int[] cardIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<int> GetCardsInOpenBills(IAdapterContext context, int accountId, int[] cardIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IOpenBusinessEvent> GetOpenBusinessEvents(IAdapterContext context)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> GetAllocatableBusinessEvents(IAdapterContext context, int[] transactionIds)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<BankFeedRuleEntity> GetMatchingRules(IAdapterContext context, int accountId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<BankFeedRuleEntity> GetMatchingRulesForAllTransactions(IAdapterContext context, int accountId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<BankFeedRuleEntity> GetAllMatchRules(IAdapterContext context, int[] ruleIds)
        {
            throw new NotImplementedException();
        }
    }
}
