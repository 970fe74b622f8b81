/*
 * Bank feed account operations on a validator: lookups by account, translator account or feed
 * account ids, and balance and setup checks. It also changes account links, merges feed accounts
 * and deletes them.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    public interface IBankFeedAccountService : IValidator
    {
        IEnumerable<IBankFeedAccount> GetBankFeedAccounts();
        IEnumerable<IBankFeedAccount> GetBankFeedAccountsByAccountIds(int[] accountIds);
        IEnumerable<IBankFeedAccount> GetBankFeedAccountsByTranslatorAccountIds(string[] translatorAccountIds);
        IEnumerable<IBankFeedAccount> GetBankFeedAccountsByBankFeedAccountIds(int[] bankFeedAccountIds);
        /// <summary>
        /// The closing balance comes back as a date and amount pair, either of which may be null.
        /// </summary>
        Tuple<DateTime?, decimal?> GetLatestClosingBalance(int accountId);
        bool IsBankFeedsSetup();
        bool HasUnassociatedAccountWithBankTransaction();
        bool HasBankFeedAccount(int accountId);
        List<int> AssociateBankFeedWithAccount(IEnumerable<IBankFeedAccount> items);
        void MergeBankFeedAccounts(int bankFeedAccountId1, int bankFeedAccountId2);
        void DeleteBankFeedWithAccount(int[] bankFeedAccountIds);
        IBankFeedAccount GetExistingOrCreateNewBankFeedAccount(IBankFeedAccountCreateObject bankFeedAccountCreateObject);
    }
}
