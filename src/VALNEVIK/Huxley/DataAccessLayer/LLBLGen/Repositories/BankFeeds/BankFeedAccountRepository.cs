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
        public ISAPIBankFeedAccount GetNewBankFeedAccount()
        {
            return new BankFeedAccountEntity();
        }

        public IEnumerable<IBankFeedAccount> GetBankFeedAccountsByAccountIds(IAdapterContext context, int[] accountIds)
        {
            return BankFeedAccounts(context).Where(account => account.AccountId.HasValue && accountIds.Contains(account.AccountId.Value)).ToList();
        }

        public void AddBankFeedAccount(IAdapterContext context, ISAPIBankFeedAccount bankFeedAccount)
        {
            context.Write(database => database.Save((BankFeedAccountEntity)bankFeedAccount));
        }

        /// <summary>
        /// The stored feed accounts, each holding its stored AccountId as the value its changes are measured from.
        /// </summary>
        private static IEnumerable<BankFeedAccountEntity> BankFeedAccounts(IAdapterContext context)
        {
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
            throw new NotImplementedException();
        }

        public bool HasUnassociatedAccountWithBankFeedTransaction(IAdapterContext context)
        {
            throw new NotImplementedException();
        }

        public bool HasBankFeedAccount(IAdapterContext context, int accountId)
        {
            throw new NotImplementedException();
        }

        public void AssociateBankFeedWithAccount(IAdapterContext context, IEnumerable<IBankFeedAccount> bankFeedAccounts)
        {
            throw new NotImplementedException();
        }

        public void MergeAccountsCreatedOnImportAndOnOnboarding(IAdapterContext context, IBankFeedAccount actualBankFeedAccount, IBankFeedAccount bankFeedAccountFromFeed)
        {
            throw new NotImplementedException();
        }

        public void DeleteBankFeedWithAccount(IAdapterContext context, int[] bankFeedAccountIds)
        {
            throw new NotImplementedException();
        }
    }
}
