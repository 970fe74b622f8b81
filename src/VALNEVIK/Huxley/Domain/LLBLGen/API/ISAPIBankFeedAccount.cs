/*
 * Defines the bank feed account contract, extending IBankFeedAccount with bank details and
 * registration status fields.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.API
{
    public interface ISAPIBankFeedAccount : IBankFeedAccount
    {
        int BankId { get; set; }
        string BankAccountName { get; set; }
        string BankAccountNumber { get; set; }
        string BankAccountType { get; set; }
        string BankNumber { get; set; }
        /// <summary>
        /// These three members hide same-named members of IBankFeedAccount with get and set
        /// versions. One public property on an implementing class can satisfy both declarations.
        /// </summary>
        new string BankCurrencyCode { get; set; }
        new string CountryCode { get; set; }
        new string TranslatorAccountId { get; set; }
        string RegistrationStatus { get; set; }
        DateTime RegistrationStatusLastUpdate { get; set; }
        bool BankAccountFieldPartiallyHeld { get; set; }
    }
}
