/*
 * Stores and queries bank feed accounts, the feed-side records that AccountId may link to a ledger
 * account. Reads go through BankFeedAccounts and are filtered in memory into lists built before
 * returning. Changes are queued through the context's Write and reach the database only at Commit,
 * and some of them look rows up again by id at that point.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class BankFeedAccountRepository : IBankFeedAccountRepository
    {
        /// <summary>
        /// Returns an unsaved entity, which is the concrete type the cast in AddBankFeedAccount
        /// expects.
        /// </summary>
        public ISAPIBankFeedAccount GetNewBankFeedAccount()
        {
            return new BankFeedAccountEntity();
        }

        public IEnumerable<IBankFeedAccount> GetBankFeedAccountsByAccountIds(IAdapterContext context, int[] accountIds)
        {
            // Feed accounts with no linked ledger account never match, whatever ids are passed.
            return BankFeedAccounts(context).Where(account => account.AccountId.HasValue && accountIds.Contains(account.AccountId.Value)).ToList();
        }

        public void AddBankFeedAccount(IAdapterContext context, ISAPIBankFeedAccount bankFeedAccount)
        {
            // The cast runs inside the queued action, so an object of another type fails at Commit
            // rather than here.
            context.Write(database => database.Save((BankFeedAccountEntity)bankFeedAccount));
        }

        /// <summary>
        /// The stored feed accounts, each holding its stored AccountId as the value its changes are measured from.
        /// </summary>
        private static IEnumerable<BankFeedAccountEntity> BankFeedAccounts(IAdapterContext context)
        {
            // This is lazy: AccountIdDbValue is set on each row as it is enumerated, including
            // rows that a later Where drops, and it is set again on every enumeration.
            return context.Fetch<BankFeedAccountEntity>().Select(account =>
            {
                account.AccountIdDbValue = account.AccountId;
                return account;
            });
        }

        public IEnumerable<IBankFeedAccount> GetBankFeedAccountWithBank(IAdapterContext context)
        {
            return BankFeedAccounts(context).ToList();
        }

        public IEnumerable<ISAPIBankFeedAccount> GetBankFeedAccountsByTranslatorAccountId(IAdapterContext context, string[] translatorAccountIds)
        {
            return BankFeedAccounts(context).Where(account => translatorAccountIds.Contains(account.TranslatorAccountId)).ToList();
        }

        public IEnumerable<IBankFeedAccount> GetBankFeedAccountsByBankFeedAccountId(IAdapterContext context, int[] bankFeedAccountIds)
        {
            return BankFeedAccounts(context).Where(account => bankFeedAccountIds.Contains(account.Id)).ToList();
        }

        public Tuple<DateTime?, decimal?> GetLatestClosingBalance(IAdapterContext context, int accountId)
        {
            var bankFeedAccountIds = BankFeedAccounts(context).Where(account => account.AccountId == accountId).Select(account => account.Id).ToList();
            // Only events that carry a closing balance count. Ordering by BalanceDate then Id
            // makes LastOrDefault take the latest date and, on a tie, the higher id, so events 4
            // and 7 on one date give event 7. With no such event, both tuple items are null.
            var latest = context.Fetch<BankFeedEventEntity>()
                .Where(bankFeedEvent => bankFeedAccountIds.Contains(bankFeedEvent.BankFeedAccountId) && bankFeedEvent.ClosingBalanceAmount.HasValue)
                .OrderBy(bankFeedEvent => bankFeedEvent.BalanceDate)
                .ThenBy(bankFeedEvent => bankFeedEvent.Id)
                .LastOrDefault();

            return new Tuple<DateTime?, decimal?>(latest?.BalanceDate, latest?.ClosingBalanceAmount);
        }

        public bool HasUnassociatedAccountWithBankFeedTransaction(IAdapterContext context)
        {
            // A null AccountId marks a feed account that is linked to no ledger account. The
            // result is true only if at least one of that account's events holds a transaction.
            var unassociatedIds = BankFeedAccounts(context).Where(account => account.AccountId == null).Select(account => account.Id).ToList();
            var eventIds = context.Fetch<BankFeedEventEntity>().Where(bankFeedEvent => unassociatedIds.Contains(bankFeedEvent.BankFeedAccountId)).Select(bankFeedEvent => bankFeedEvent.Id).ToList();
            return context.Fetch<BankFeedTransactionEntity>().Any(transaction => eventIds.Contains(transaction.BankFeedEventId));
        }

        public bool HasBankFeedAccount(IAdapterContext context, int accountId)
        {
            return BankFeedAccounts(context).Any(account => account.AccountId == accountId);
        }

        public void AssociateBankFeedWithAccount(IAdapterContext context, IEnumerable<IBankFeedAccount> bankFeedAccounts)
        {
            // The source is read once here, so the queued write uses the accounts as they were
            // listed at call time.
            var items = bankFeedAccounts.ToList();
            context.Write(database => items.ForEach(item =>
            {
                // Only AccountId and IsLinkedAccountAutoCreated are copied onto the stored row,
                // and its other fields keep their stored values.
                var stored = database.Find<BankFeedAccountEntity>(item.Id);
                stored.AccountId = item.AccountId;
                stored.IsLinkedAccountAutoCreated = item.IsLinkedAccountAutoCreated;
                database.Save(stored);
            }));
        }

        public void MergeAccountsCreatedOnImportAndOnOnboarding(IAdapterContext context, IBankFeedAccount actualBankFeedAccount, IBankFeedAccount bankFeedAccountFromFeed)
        {
            var actualId = actualBankFeedAccount.Id;
            var importedId = bankFeedAccountFromFeed.Id;
            // Events move to the kept account before the imported account is deleted, so none is
            // left pointing at a removed id. The kept account then takes the imported one's link
            // and auto-created flag.
            context.Write(database =>
            {
                foreach (var bankFeedEvent in database.Rows<BankFeedEventEntity>().Where(bankFeedEvent => bankFeedEvent.BankFeedAccountId == importedId))
                {
                    bankFeedEvent.BankFeedAccountId = actualId;
                    database.Save(bankFeedEvent);
                }

                var imported = database.Find<BankFeedAccountEntity>(importedId);
                var actual = database.Find<BankFeedAccountEntity>(actualId);
                actual.AccountId = imported.AccountId;
                actual.IsLinkedAccountAutoCreated = imported.IsLinkedAccountAutoCreated;
                database.Save(actual);
                database.Delete<BankFeedAccountEntity>(importedId);
            });
        }

        public void DeleteBankFeedWithAccount(IAdapterContext context, int[] bankFeedAccountIds)
        {
            // Events are deleted first and the accounts after, so no event is left referring to a
            // deleted feed account.
            context.Write(database =>
            {
                foreach (var bankFeedEvent in database.Rows<BankFeedEventEntity>().Where(bankFeedEvent => bankFeedAccountIds.Contains(bankFeedEvent.BankFeedAccountId)))
                {
                    database.Delete<BankFeedEventEntity>(bankFeedEvent.Id);
                }

                foreach (var bankFeedAccountId in bankFeedAccountIds)
                {
                    database.Delete<BankFeedAccountEntity>(bankFeedAccountId);
                }
            });
        }
    }
}
