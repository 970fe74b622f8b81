/*
 * Data-contract model of a feed response. A BankFeedsDataObject holds an optional error, paging
 * and entitlement fields and a list of BankAccount, each with its Balances. Raw text and numbers
 * from the provider are kept as bound, and typed views (registration time, entitlement status,
 * error code, transaction code and transaction date) are computed on every read. Most views throw
 * a data-provider exception on bad input, but EntitlementStatusType falls back to Unknown instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Services.BankFeeds;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    [DataContract]
    [Serializable]
    public class BankAccount
    {
        public BankAccount()
        {
            // Gives a newly constructed account an empty list behind the private setter.
            Balances = new List<Balance>();
        }

        [DataMember(Name = "acctBSB")]
        public string BankNumber { get; set; }

        [DataMember(Name = "acctName")]
        public string BankAccountName { get; set; }

        [DataMember(Name = "acctNumber")]
        public string BankAccountNumber { get; set; }

        [DataMember(Name = "acctRegNumber")]
        public string TranslatorAccountId { get; set; }

        [DataMember(Name = "acctType")]
        public string BankAccountType { get; set; }

        [DataMember(Name = "bankCode")]
        public string BankCode { get; set; }

        [DataMember(Name = "currencyCode")]
        public string BankCurrencyCode { get; set; }

        [DataMember(Name = "registrationStatus")]
        public string RegistrationStatus { get; set; }

        [DataMember(Name = "registrationStatusChangedAt")]
        public long RegistrationStatusLastUpdateAsLong { get; set; }

        public DateTime RegistrationStatusLastUpdateUTC
        {
            get
            {
                // Scales milliseconds to ticks (10,000 per millisecond) and adds a fixed tick
                // offset, so 1,500 ms becomes 15,000,000 ticks before the offset is added. The
                // DateTime(long) constructor leaves Kind as Unspecified and throws if the total
                // falls outside DateTime's range.
                return new DateTime(RegistrationStatusLastUpdateAsLong * TimeSpan.TicksPerMillisecond + 621355968000000000);
            }
        }

        [DataMember(Name = "bankAccountFeedPartiallyHeld")]
        public bool BankAccountFieldPartiallyHeld { get; set; }

        [DataMember(Name = "balances")]
        public List<Balance> Balances { get; private set; }
    }

    [DataContract]
    [Serializable]
    public class BankFeedsDataObject : IBankFeedsDataObject
    {
        public BankFeedsDataObject()
        {
            Accounts = new List<BankAccount>();
        }
        #region Public Properties

        [DataMember(Name = "feedError")]
        public BFWSError FeedError { get; set; }

        [DataMember(Name = "accounts")]
        public List<BankAccount> Accounts { get; private set; }

        [DataMember(Name = "translatorId")]
        public string TranslatorId { get; set; }

        [DataMember(Name = "cdfGuid")]
        public string CdfGuid { get; set; }

        [DataMember(Name = "moreDataAvailable")]
        public bool MoreDataAvailable { get; set; }

        [DataMember(Name = "entitlementStatus")]
        public string EntitlementStatus { get; set; }

        public BankFeedEntitlementStatus EntitlementStatusType
        {
            get
            {
                var status = BankFeedEntitlementStatus.Unknown;
                try
                {
                    // Parses case-insensitively by member name or by number, so a numeric string
                    // such as "7" is accepted even when no member has that value. Null, empty or
                    // unknown names throw ArgumentException (ArgumentNullException derives from
                    // it), and the catch swallows it so Unknown is returned.
                    status = (BankFeedEntitlementStatus)Enum.Parse(typeof(BankFeedEntitlementStatus), EntitlementStatus, ignoreCase: true);
                }
                catch (ArgumentException){}
                return status;
            }
        }

        #endregion
    }

    /// <summary>
    /// Abstraction of the feed response; Accounts is read-only here, matching the private setter on
    /// the class.
    /// </summary>
    public interface IBankFeedsDataObject
    {
        BFWSError FeedError { get; set; }

        List<BankAccount> Accounts { get; }

        string TranslatorId { get; set; }

        string CdfGuid { get; set; }

        bool MoreDataAvailable { get; set; }

        string EntitlementStatus { get; set; }

        BankFeedEntitlementStatus EntitlementStatusType { get; }
    }

    [DataContract]
    [Serializable]
    public class BFWSError
    {
        /// <summary>
        /// Hidden from IntelliSense so callers reach for the typed ErrorCode instead of the raw
        /// text.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DataMember(Name = "code")]
        public string Code { get; set; }

        /// <summary>
        /// Converts the text code to a TranslatorResult. It throws a data-provider exception when
        /// Code is null, is not an integer, or is an integer with no matching member; for example
        /// "12" succeeds only if TranslatorResult defines 12.
        /// </summary>
        public TranslatorResult ErrorCode
        {
            get
            {
                int code;
                if (!int.TryParse(Code, out code))
                {
                    throw new HuxleyLiveServicesException(ExceptionCodes.DataProviderException,
                        "Invalid error code from Translator.", "Field: ErrorCode", Code);
                }
                if (!Enum.IsDefined(typeof(TranslatorResult), code))
                {
                    throw new HuxleyLiveServicesException(ExceptionCodes.DataProviderException,
                        "Invalid error code from Translator.", "Field: ErrorCode", Code);
                }
                return (TranslatorResult)code;
            }
        }
    }

    [DataContract]
    [Serializable]
    public class Transaction
    {
        [DataMember(Name = "amount")]
        public long Amount { get; set; }

        [DataMember(Name = "analysis")]
        public string Analysis { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "fitId")]
        public string TranslatorTransactionId { get; set; }

        [DataMember(Name = "otherParty")]
        public string OtherParty { get; set; }

        [DataMember(Name = "particulars")]
        public string Particulars { get; set; }

        [DataMember(Name = "refNo")]
        public string Reference { get; set; }

        [DataMember(Name = "tranCode")]
        public string TransactionCodeAsString { get; set; }

        [DataMember(Name = "valueDate")]
        public string TransactionDateAsString { get; set; }

        [DataMember(Name = "text")]
        public string TextField { get; set; }

        [IgnoreDataMember]
        public int TransactionCode
        {
            get
            {
                int transactionCode;
                if (!int.TryParse(TransactionCodeAsString, out transactionCode))
                {
                    throw new HuxleyLiveServicesException(ExceptionCodes.DataProviderException,
                        "Invalid response from Translator.", "Field: tranCode", TransactionCodeAsString);
                }
                return transactionCode;
            }
        }

        [IgnoreDataMember]
        public DateTime TransactionDate
        {
            get
            {
                DateTime transactionDate;
                if (!DateTime.TryParseExact(TransactionDateAsString, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out transactionDate))
                {
                    throw new HuxleyLiveServicesException(ExceptionCodes.DataProviderException,
                        "Invalid response from Translator.", "Field: valueDate", TransactionDateAsString);
                }
                transactionDate = DateTime.SpecifyKind(transactionDate, DateTimeKind.Unspecified);
                return transactionDate;
            }
        }
    }
}
