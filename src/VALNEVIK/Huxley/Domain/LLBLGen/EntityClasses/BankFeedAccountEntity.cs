/*
 * Stores a bank feed account as a row and tracks whether its linked account differs from the value
 * last loaded.
 */
using System;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedAccountEntity : ISAPIBankFeedAccount, IRow
    {
        public int Id { get; set; }
        public int? AccountId { get; set; }
        /// <summary>
        /// AccountIdDbValue holds the stored account id for comparison. Whatever sets it is
        /// responsible for keeping it current after a save.
        /// </summary>
        public int? AccountIdDbValue { get; set; }
        /// <summary>
        /// The nullable comparison gives false when both values are null and true when only one is
        /// null. For example, AccountId 5 against a stored null gives true.
        /// </summary>
        public bool IsAccountIdChanged => AccountId != AccountIdDbValue;
        public bool IsLinkedAccountAutoCreated { get; set; }
        public int BankId { get; set; }
        public string BankAccountName { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankAccountType { get; set; }
        public string BankNumber { get; set; }
        public string BankCurrencyCode { get; set; }
        public string CountryCode { get; set; }
        public string TranslatorAccountId { get; set; }
        public string RegistrationStatus { get; set; }
        public DateTime RegistrationStatusLastUpdate { get; set; }
        public bool BankAccountFieldPartiallyHeld { get; set; }

        /// <summary>
        /// The row key maps to Id.
        /// </summary>
        int IRow.RowId { get => Id; set => Id = value; }
    }
}
