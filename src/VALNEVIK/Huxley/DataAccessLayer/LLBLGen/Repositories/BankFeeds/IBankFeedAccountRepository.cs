using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IBankFeedAccountRepository
    {
        ISAPIBankFeedAccount GetNewBankFeedAccount();

        /// <summary>
        /// Every feed account.
        /// </summary>
        IEnumerable<IBankFeedAccount> GetBankFeedAccountWithBank(IAdapterContext context);

        IEnumerable<IBankFeedAccount> GetBankFeedAccountsByAccountIds(IAdapterContext context, int[] accountIds);
        IEnumerable<ISAPIBankFeedAccount> GetBankFeedAccountsByTranslatorAccountId(IAdapterContext context, string[] translatorAccountIds);
        IEnumerable<IBankFeedAccount> GetBankFeedAccountsByBankFeedAccountId(IAdapterContext context, int[] bankFeedAccountIds);

        /// <summary>
        /// The balance date and closing balance of the latest balance of the feed linked to the account.
        /// </summary>
        Tuple<DateTime?, decimal?> GetLatestClosingBalance(IAdapterContext context, int accountId);

        bool HasUnassociatedAccountWithBankFeedTransaction(IAdapterContext context);
        bool HasBankFeedAccount(IAdapterContext context, int accountId);

        /// <summary>
        /// Saves the accounts each feed account is linked to.
        /// </summary>
        void AssociateBankFeedWithAccount(IAdapterContext context, IEnumerable<IBankFeedAccount> bankFeedAccounts);

        /// <summary>
        /// Moves what the feed account created on import holds to the one created from the feed, and deletes it.
        /// </summary>
        void MergeAccountsCreatedOnImportAndOnOnboarding(IAdapterContext context, IBankFeedAccount actualBankFeedAccount, IBankFeedAccount bankFeedAccountFromFeed);

        void DeleteBankFeedWithAccount(IAdapterContext context, int[] bankFeedAccountIds);

        /// <summary>
        /// Inserts a new feed account or saves the changes of a stored one.
        /// </summary>
        void AddBankFeedAccount(IAdapterContext context, ISAPIBankFeedAccount bankFeedAccount);
    }
}
