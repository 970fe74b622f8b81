/*
 * Models one balance from the feed provider's response, together with its transactions, and the
 * outcome of a feed request. Balance is bound through data-contract names and keeps the raw date
 * text, and BalanceDate parses that text on every read. BankFeedRequestResult carries the provider
 * result code, the more-data flag, the entitlement status and the new-feed map for callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Services.BankFeeds;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    [DataContract]
    [Serializable]
    public class Balance
    {
        public Balance()
        {
            // Gives a newly constructed balance an empty list, since the setter is private and
            // callers can only add to it.
            Transactions = new List<Transaction>();
        }

        [DataMember(Name = "accruedCrInterest")]
        public decimal AccruedCreditInterest { get; set; }

        [DataMember(Name = "accruedDrInterest")]
        public decimal AccruedDebitInterest { get; set; }

        [DataMember(Name = "asOfDate")]
        public string AsOfDate { get; set; }

        [IgnoreDataMember]
        public DateTime? BalanceDate
        {
            get
            {
                // Null or empty date text yields null rather than an error.
                if (string.IsNullOrEmpty(AsOfDate)) return null;

                DateTime balanceDate;
                // Accepts only day/month/four-digit-year with one or two digits for day and month,
                // under the invariant culture; any other shape throws a data-provider exception
                // carrying the field name and the raw value.
                if (!DateTime.TryParseExact(AsOfDate, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out balanceDate))
                {
                    throw new HuxleyLiveServicesException(ExceptionCodes.DataProviderException,
                        "Invalid response from Translator.", "Field: asOfDate", AsOfDate);
                }
                balanceDate = DateTime.SpecifyKind(balanceDate, DateTimeKind.Unspecified);
                return balanceDate;
            }
        }

        [DataMember(Name = "balanceId")]
        public long TranslatorBalanceId { get; set; }

        [DataMember(Name = "openingBalance")]
        public decimal? OpeningBalance { get; set; }

        [DataMember(Name = "closingBalance")]
        public long? ClosingBalance { get; set; }

        [DataMember(Name = "transactions")]
        public List<Transaction> Transactions { get; private set; }
    }

    public class BankFeedRequestResult : IBankFeedRequestResult
    {
        /// <summary>
        /// Reads as Unknown until a caller sets a status.
        /// </summary>
        private BankFeedEntitlementStatus _entitlementStatus = BankFeedEntitlementStatus.Unknown;

        private bool _moreDataAvailable;
        private bool _partiallyHeld;

        public TranslatorResult TranslatorResult { get; set; }

        public bool MoreDataAvailable
        {
            get { return _moreDataAvailable; }
            set { _moreDataAvailable = value; }
        }

        public BankFeedEntitlementStatus EntitlementStatus
        {
            get { return _entitlementStatus; }
            set { _entitlementStatus = value; }
        }

        public bool BankAccountFieldPartiallyHeld
        {
            get { return _partiallyHeld; }
            set { _partiallyHeld = value; }
        }

        public Dictionary<int,int> NewFeedInfo { get; set; }
    }
}
