/*
 * Fetches a bank transaction feed from a translator client for the current company file and writes
 * it to the company database. RetrieveOnlineTransactions checks the token and the licence, then
 * RetrieveFeed works inside one HuxleyTransactionScope: it reads company settings, asks the
 * translator for data after the stored last balance id, validates and maps the reply, and on
 * success stores banks, then feed accounts, then feed events. After a successful store it updates
 * the settings and may emit an uncoded-transactions event. Most collaborators are lazy properties,
 * created from CompanyFile on first read and cached for the life of the instance. The newFeedsInfo
 * field is instance state that is copied into every result this instance returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Security.Licensing;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.API.Repositories;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.LiveServices.Services.API;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using IBankFeedsDataObject = VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel.IBankFeedsDataObject;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    [RegisterProfiledType(typeof(IBankFeedsService))]
    [RegisterProfiledType(typeof(ISAPIBankFeedsService))]
    [EndpointContractAttribute(typeof(IBankFeedsService))]
    public partial class BankFeedsService : Service, ISAPIBankFeedsService
    {
        /// <summary>
        /// Creates repositories and adapter contexts; it is used for the bank feed, journal and
        /// match repositories and for the bank and feed account writes below.
        /// </summary>
        private readonly IRepositoryFactoryManager _repositoryFactoryManager;
        /// <summary>
        /// Source of all feed data; RetrieveFeed passes it the token, company file GUID and last
        /// balance id.
        /// </summary>
        private readonly ITranslatorClient _translatorClient;
        /// <summary>
        /// The public constructor fills this with a new BusinessEventService for the same company
        /// file.
        /// </summary>
        private readonly ISAPIBusinessEventService _businessEventService;
        /// <summary>
        /// Internal so other parts of this partial class can set it; RetrieveFeed hands this same
        /// dictionary instance to the caller as NewFeedInfo.
        /// </summary>
        internal Dictionary<int, int> newFeedsInfo;
        private IDictionary<int,IPurchaseDiscountSummary> _purchaseDiscountLookupBillLines;
        private IDictionary<int, IPurchaseDiscountSummary> _purchaseDiscountLookupOrderLines;
        private ITaxCodeService _taxCodeService;
        private ICardService _cardService;
        private ICashReceiptServiceLocalTax _taxCalculator;
        private IReceiveMoneyContainerService _receiveMoneyContainerService;
        private IJournalService _journalService;
        private IAccountService _accountService;
        private ICashPaymentServiceLocalTax _cashPaymentServiceLocalTax;
        private ISpendMoneyContainerService _spendMoneyContainerService;
        private IPresentationSalesService _presentationSalesService;
        private ISaleEventService _saleEventService;
        /// <summary>
        /// Created eagerly and shared across calls on this instance, unlike the lazily created
        /// services.
        /// </summary>
        private readonly ConcurrentDictionary<int, ISaleEvent> _saleEventsLookup = new ConcurrentDictionary<int, ISaleEvent>();
        private IDefaultAccountSettingsService _defaultAccountSettingsService;
        private IReceivePaymentContainerService _receivePaymentContainerService;
        private IPresentationPurchasesService _presentationPurchasesService;
        private IPayBillContainerService _payBillContainerService;
        private readonly int ParameterSize = 1000;
        private IBankFeedsRepository _bankFeedsRepository;
        private IBusinessEventRepository _businessEventRepository;
        private IJournalRepository _journalRepository;
        private IMatchTransactionRepository _matchTransactionRepository;
        private ICashReceiptService _cashReceiptEventService;
        private ICashPaymentService _cashPaymentEventService;
        private IBankFeedAccountService _bankFeedAccountService;
        private IIntCompanyPreferences _preferences;

        /// <summary>
        /// Each lazy property below follows the same rule: the first read creates the service
        /// through CompanyFile.Application.CreateService for this company file and stores it in its
        /// backing field, and later reads return that same object.
        /// </summary>
        private ITaxCodeService TaxCodeService
        {
            get { return _taxCodeService ?? (_taxCodeService = CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile)); }
        }

        private ICardService CardService
        {
            get { return _cardService ?? (_cardService = CompanyFile.Application.CreateService<ICardService>(CompanyFile)); }
        }

        private ICashReceiptServiceLocalTax TaxCalculator
        {
            get { return _taxCalculator ?? (_taxCalculator = CompanyFile.Application.CreateService<ICashReceiptServiceLocalTax>(CompanyFile)); }
        }

        private IReceiveMoneyContainerService ReceiveMoneyContainerService
        {
            get { return _receiveMoneyContainerService ?? (_receiveMoneyContainerService = CompanyFile.Application.CreateService<IReceiveMoneyContainerService>(CompanyFile)); }
        }

        private IJournalService JournalService
        {
            get { return _journalService ?? (_journalService = CompanyFile.Application.CreateService<IJournalService>(CompanyFile)); }
        }

        private IAccountService AccountService
        {
            get { return _accountService ?? (_accountService = CompanyFile.Application.CreateService<IAccountService>(CompanyFile)); }
        }

        private ICashPaymentServiceLocalTax CashPaymentServiceLocalTax
        {
            get { return _cashPaymentServiceLocalTax ?? (_cashPaymentServiceLocalTax = CompanyFile.Application.CreateService<ICashPaymentServiceLocalTax>(CompanyFile)); }
        }

        private ISpendMoneyContainerService SpendMoneyContainerService
        {
            get { return _spendMoneyContainerService ?? (_spendMoneyContainerService = CompanyFile.Application.CreateService<ISpendMoneyContainerService>(CompanyFile)); }
        }

        private IPresentationSalesService PresentationSalesService
        {
            get { return _presentationSalesService ?? (_presentationSalesService = CompanyFile.Application.CreateService<IPresentationSalesService>(CompanyFile)); }
        }

        private ISaleEventService SaleEventService
        {
            get { return _saleEventService ?? (_saleEventService = CompanyFile.Application.CreateService<ISaleEventService>(CompanyFile)); }
        }

        /// <summary>
        /// Same lazy create-and-cache pattern, written across two lines.
        /// </summary>
        private IDefaultAccountSettingsService DefaultAccountSettingsService
        {
            get
            {
                return _defaultAccountSettingsService ??
                       (_defaultAccountSettingsService = CompanyFile.Application.CreateService<IDefaultAccountSettingsService>(CompanyFile));
            }
        }

        private IReceivePaymentContainerService ReceivePaymentContainerService
        {
            get { return _receivePaymentContainerService ?? (_receivePaymentContainerService = CompanyFile.Application.CreateService<IReceivePaymentContainerService>(CompanyFile)); }
        }

        private IPresentationPurchasesService PresentationPurchasesService
        {
            get { return _presentationPurchasesService ?? (_presentationPurchasesService = CompanyFile.Application.CreateService<IPresentationPurchasesService>(CompanyFile)); }
        }

        private IPayBillContainerService PayBillContainerService
        {
            get { return _payBillContainerService ?? (_payBillContainerService = CompanyFile.Application.CreateService<IPayBillContainerService>(CompanyFile)); }
        }

        private IReceivePaymentEventService _receivePaymentEventService;

        private IReceivePaymentEventService ReceivePaymentEventService
        {
            get { return _receivePaymentEventService ?? (_receivePaymentEventService = CompanyFile.Application.CreateService<IReceivePaymentEventService>(CompanyFile)); }
        }

        private IIntPayBillEventService _payBillEventService;

        private IIntPayBillEventService PayBillEventService
        {
            get { return _payBillEventService ?? (_payBillEventService = CompanyFile.Application.CreateService<IIntPayBillEventService>(CompanyFile)); }
        }

        private ITransferMoneyEventService _transferMoneyEventService;

        private ITransferMoneyEventService TransferMoneyEventService
        {
            get { return _transferMoneyEventService ?? (_transferMoneyEventService = CompanyFile.Application.CreateService<ITransferMoneyEventService>(CompanyFile)); }
        }

        /// <summary>
        /// Default wiring: the shared RepositoryFactoryManager.Instance, a new TranslatorClient
        /// over the company file's application, and a new BusinessEventService for the file.
        /// </summary>
        public BankFeedsService(ICompanyFile cf)
            : this(cf, RepositoryFactoryManager.Instance, new TranslatorClient(cf.Application), new BusinessEventService(cf))
        {}

        /// <summary>
        /// Takes the collaborators explicitly; base(cf) keeps the company file that every lazy
        /// property and repository call below relies on.
        /// </summary>
        internal BankFeedsService(ICompanyFile cf, IRepositoryFactoryManager manager, ITranslatorClient translator,
            ISAPIBusinessEventService businessEventService)
            : base(cf)
        {
            _repositoryFactoryManager = manager;
            _translatorClient = translator;
            _businessEventService = businessEventService;
        }

        /// <summary>
        /// Built from the injected factory manager, not from CompanyFile.RepositoryFactory.
        /// </summary>
        private IBankFeedsRepository BankFeedsRepository
        {
            get { return _bankFeedsRepository ?? (_bankFeedsRepository = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>()); }
        }

        /// <summary>
        /// Comes from the company file's own repository factory and is cast, so a repository that
        /// does not implement IBusinessEventRepository throws InvalidCastException on first read.
        /// </summary>
        private IBusinessEventRepository BusinessEventRepository
        {
            get { return _businessEventRepository ?? (_businessEventRepository = (IBusinessEventRepository)CompanyFile.RepositoryFactory.GetRepository<ISAPIBusinessEvent>()); }
        }

        private IJournalRepository JournalRepository
        {
            get { return _journalRepository ?? (_journalRepository = _repositoryFactoryManager.CreateRepository<IJournalRepository>()); }
        }

        /// <summary>
        /// Preferences are fetched once and cached, so changes saved after the first read are not
        /// seen by this instance.
        /// </summary>
        private IIntCompanyPreferences Preferences
        {
            get { return _preferences ?? (_preferences = (IIntCompanyPreferences)CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile).GetPreferences()); }
        }

        private IBankFeedAccountService BankFeedAccountService
        {
            get { return _bankFeedAccountService ?? (_bankFeedAccountService = CompanyFile.Application.CreateService<IBankFeedAccountService>(CompanyFile)); }
        }

        /// <summary>
        /// Backing field is _cashPaymentEventService even though the property returns
        /// ICashPaymentService.
        /// </summary>
        private ICashPaymentService CashPaymentService
        {
            get { return _cashPaymentEventService ?? (_cashPaymentEventService = CompanyFile.Application.CreateService<ICashPaymentService>(CompanyFile)); }
        }

        private ICashReceiptService CashReceiptService
        {
            get { return _cashReceiptEventService ?? (_cashReceiptEventService = CompanyFile.Application.CreateService<ICashReceiptService>(CompanyFile)); }
        }

        private IMatchTransactionRepository MatchTransactionRepository
        {
            get { return _matchTransactionRepository ?? (_matchTransactionRepository = _repositoryFactoryManager.CreateRepository<IMatchTransactionRepository>()); }
        }


        /// <summary>
        /// Checks run in order: an empty or null token fails first, before any licence check.
        /// VerifyCompanyLicense guarantees DataFileGuid has a value, which is why .Value is read
        /// without a check.
        /// </summary>
        public IBankFeedRequestResult RetrieveOnlineTransactions(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                _logger.Error("Cannot retreive feed from translator. Token required.");
                throw new HuxleyLiveServicesException(ExceptionCodes.Bankfeed_MissingTranslatorToken);
            }

            VerifyCompanyLicense();
            return RetrieveFeed(token, CompanyFile.Licence.DataFileGuid.Value);
        }

        /// <summary>
        /// Each check throws on the first failure: not activated, then sample or tutorial file,
        /// then missing GUID. The GUID case throws InvalidDataException rather than
        /// HuxleyLiveServicesException. Virtual, so a subclass can replace the checks.
        /// </summary>
        protected virtual void VerifyCompanyLicense()
        {
            var licence = CompanyFile.Licence;

            if (!licence.IsActivated)
            {
                _logger.Error("Non-Activated company file cannot connect to translator");
                throw new HuxleyLiveServicesException(ExceptionCodes.Bankfeed_NotActivatedCompanyFile);
            }
            if (licence.IsSampleFile || licence.IsTutorialFile)
            {
                _logger.Error("Sample company file cannot connect to translator");
                throw new HuxleyLiveServicesException(ExceptionCodes.Bankfeed_SampleFileNotSupported);
            }
            if (!licence.DataFileGuid.HasValue)
            {
                _logger.Error("Cannot connect to translator when GUID of Company file is null");
                throw new InvalidDataException("Company file with null GUID");
            }
        }

        /// <summary>
        /// All reads and writes, including the settings update, happen inside one transaction
        /// scope. If anything throws before ts.Complete, the scope is disposed without being
        /// completed.
        /// </summary>
        internal IBankFeedRequestResult RetrieveFeed(string token, Guid guid)
        {
            using (var ts = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                // Settings are read before the translator call because BankFeedLastBalanceId tells
                // the translator where to continue from; null there is passed as is.
                var settingsService = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
                var settings = (IIntCompanySettings)settingsService.GetSettings();

                
                var feedResult = _translatorClient.RetrieveFeed(token, guid, settings.BankFeedLastBalanceId, null); 
                
                // Must run before GetFeedRequestResult, which reads FeedError.ErrorCode and would
                // fail on a null feed or null FeedError.
                ValidateFeedData(guid, feedResult);
                var feedRequestResult = GetFeedRequestResult(feedResult);

                // Only a Success result is stored. Any other result forces MoreDataAvailable to
                // false, so a caller that keeps requesting while more data is available will stop.
                if (feedRequestResult.TranslatorResult == TranslatorResult.Success)
                {
                    var bankFeedResult = StoreFeed(feedResult);

                    // Comes from the stored feed, not straight from the translator reply.
                    var bankFeedLastBalanceId = bankFeedResult.LastBalanceId;

                    settings.BankFeedTranslatorId = feedResult.TranslatorId;
                    // The request time is recorded only on success; a failed request leaves the
                    // previous value.
                    settings.BankFeedLastRequest = DateUtility.NowForServices();
                    // The stored id only moves forward. For example, a stored 120 and a feed value
                    // of 95 keep 120; a stored null and a feed value of 40 give 40 (null counts as
                    // 0). If the feed gives no id, the setting stays unchanged.
                    if (bankFeedLastBalanceId.HasValue)
                    {
                        settings.BankFeedLastBalanceId = Math.Max(settings.BankFeedLastBalanceId ?? 0, bankFeedLastBalanceId.Value);
                    }
                    // Written inside the scope, so it is kept only if ts.Complete is reached.
                    settingsService.SetSettings(settings);

                    // The event is sent only when the stored feed holds transactions. It carries
                    // the company GUID and the result's aggregator and goes through
                    // EmitBankFeedEventHelper.TryEmitBankFeedEvent.
                    if (bankFeedResult.HasAnyTransactions)
                    {
                        var @event = TransactionEventFactory.CreateUncodedTransactionsEvent(guid, bankFeedResult.Aggregator);
                        new EmitBankFeedEventHelper(CompanyFile, _logger).TryEmitBankFeedEvent(@event);
                    }
                }
                else
                    feedRequestResult.MoreDataAvailable = false;

                // newFeedsInfo is set by CreateFeedEvents when the feed is stored; otherwise it
                // keeps whatever an earlier call on this instance set (null on a new instance).
                feedRequestResult.NewFeedInfo = newFeedsInfo;

                // The log shows the raw status text from the reply, while the result carries the
                // mapped EntitlementStatusType.
                if (feedRequestResult.EntitlementStatus == BankFeedEntitlementStatus.Unknown)
                {
                    _logger.Information(string.Format("New unknown entitlement status -{0}- is returned from translator.", feedResult.EntitlementStatus));
                }
                if (feedRequestResult.BankAccountFieldPartiallyHeld)
                {
                    _logger.Information("Bank feeds partially held by VALNEVIK");
                }

                // Reached only after storage, the settings write and any event emission have all
                // finished without an exception.
                ts.Complete();

                _logger.Information("Successfully retrieved bankfeeds for company file: " + guid);
                return feedRequestResult;
            }
        }

        /// <summary>
        /// Maps the translator reply onto a request result. BankAccountFieldPartiallyHeld is an OR
        /// over all accounts: for three accounts with false, true and false it becomes true. With
        /// no accounts it stays false. Requires non-null FeedError and Accounts.
        /// </summary>
        internal IBankFeedRequestResult GetFeedRequestResult(IBankFeedsDataObject feedResult)
        {
            var bankFeedRequestResult = new BankFeedRequestResult
            {
                TranslatorResult = feedResult.FeedError.ErrorCode,
                MoreDataAvailable = feedResult.MoreDataAvailable,
                EntitlementStatus = feedResult.EntitlementStatusType,
            };

            foreach (var account in feedResult.Accounts)
            {
                bankFeedRequestResult.BankAccountFieldPartiallyHeld |= account.BankAccountFieldPartiallyHeld;
            }

            return bankFeedRequestResult;
        }

        /// <summary>
        /// Both null cases throw the same Bankfeed_ResultIsNull code after logging different
        /// messages.
        /// </summary>
        private static void ValidateFeedData(Guid guid, IBankFeedsDataObject feedResult)
        {
            if (feedResult == null)
            {
                _logger.Error("Cannot retreive feed from translator. Feed result is null.");
                throw new HuxleyLiveServicesException(ExceptionCodes.Bankfeed_ResultIsNull);
            }

            if (feedResult.FeedError == null)
            {
                _logger.Error("Cannot process feed from translator. The feed is received null error code.");
                throw new HuxleyLiveServicesException(ExceptionCodes.Bankfeed_ResultIsNull);
            }
        }

        /// <summary>
        /// The order matters. Banks must exist before feed accounts can take their BankId, and
        /// accounts must be stored before events are created for them. Failures are logged and
        /// rethrown with throw;, which keeps the original stack trace.
        /// </summary>
        internal virtual BankFeedResult StoreFeed(IBankFeedsDataObject feedResult)
        {
            try
            {
                var feedBanks = CreateFeedBanks(feedResult);
                var feedAccounts = CreateFeedAccounts(feedBanks, feedResult);
                return CreateFeedEvents(feedAccounts, feedResult);
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Error in storing feeds to the database", ex);
                throw;
            }
        }

        /// <summary>
        /// Makes sure a Bank row exists for every bank code in the feed, creating missing ones as
        /// active banks with an empty name, and returns the stored banks for those codes.
        /// </summary>
        internal IEnumerable<ISAPIBank> CreateFeedBanks(IBankFeedsDataObject feedResult)
        {
            if (feedResult == null)
            {
                throw new ArgumentNullException("feedResult");
            }

            using (var adapterContext = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                // Distinct here compares codes exactly, while the lookup below ignores case.
                var feedResultBankCodes = feedResult.Accounts.Select(account => account.BankCode).Distinct().ToArray();

                var bankRepository = _repositoryFactoryManager.CreateRepository<IBankRepository>();

                // A single query for all codes; the loop then matches against this in-memory list.
                var feedResultBanks = bankRepository.GetBankByCode(adapterContext, feedResultBankCodes);

                // Set only when a bank is added, so the re-read below happens only when needed.
                var commit = false;

                foreach (var bankCode in feedResultBankCodes)
                {
                    // SingleOrDefault throws InvalidOperationException if more than one stored
                    // bank matches the code ignoring case.
                    var existingFeedResultBank = feedResultBanks.SingleOrDefault(a => string.Compare(a.Code, bankCode, StringComparison.CurrentCultureIgnoreCase) == 0);
                    if (existingFeedResultBank == null)
                    {
                        // Create Bank entity if it does not exist
                        existingFeedResultBank = bankRepository.GetNewBank();
                        existingFeedResultBank.Code = bankCode;
                        existingFeedResultBank.Name = string.Empty;
                        existingFeedResultBank.IsActive = true;
                        bankRepository.AddBank(adapterContext, existingFeedResultBank);
                        commit = true;
                    }
                }

                // Commit is called even when nothing was added.
                adapterContext.Commit();

                if (commit)
                {
                    // Re-read after commit so that newly added banks come back with their stored
                    // Ids, which CreateFeedAccounts copies into BankId.
                    feedResultBanks = bankRepository.GetBankByCode(adapterContext, feedResultBankCodes);
                }

                return feedResultBanks;
            }
        }

        /// <summary>
        /// Inserts or updates one BankFeedAccount per feed account, matched by translator account
        /// id ignoring case. A new account needs a bank whose code matches; if none exists,
        /// InvalidOperationException is thrown. Returns the stored accounts for all the translator
        /// ids in the feed.
        /// </summary>
        internal IEnumerable<ISAPIBankFeedAccount> CreateFeedAccounts(IEnumerable<ISAPIBank> banks, IBankFeedsDataObject feedResult)
        {
            if (banks == null)
            {
                throw new ArgumentNullException("banks");
            }

            if (feedResult == null)
            {
                throw new ArgumentNullException("feedResult");
            }

            using (var adapterContext = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                // Distinct ids for a single batched lookup.
                var feedResultTranslatorAccountIds = feedResult.Accounts.Select(account => account.TranslatorAccountId).Distinct().ToArray();

                var bankFeedAccountService = CompanyFile.Application.CreateService<ISAPIBankFeedAccountService>(CompanyFile);

                // grab accounts that already exist in the database for the accounts in the transaction feed
                var feedResultBankFeedAccounts = bankFeedAccountService.GetBankFeedAccountsByTranslatorAccountId(feedResultTranslatorAccountIds);

                var bankFeedAccountRepository = _repositoryFactoryManager.CreateRepository<IBankFeedAccountRepository>();

                var commit = false;

                foreach (var feedAccount in feedResult.Accounts)
                {
                    // SingleOrDefault throws if two stored accounts share this translator id
                    // ignoring case.
                    var feedResultBankFeedAccount = feedResultBankFeedAccounts.SingleOrDefault(a => string.Compare(a.TranslatorAccountId, feedAccount.TranslatorAccountId, StringComparison.CurrentCultureIgnoreCase) == 0);
                    if (feedResultBankFeedAccount == null)
                    {
                        // if BankFeedAccount doesn't already exist, create it
                        var bank = banks.FirstOrDefault(a => string.Compare(a.Code, feedAccount.BankCode, StringComparison.CurrentCultureIgnoreCase) == 0);
                        if (bank == null)
                            throw new InvalidOperationException("Bank entity does not exist to create BankFeedAccount entity.");

                        // Only new accounts get a BankId; an existing account keeps the bank it
                        // already has.
                        feedResultBankFeedAccount = bankFeedAccountService.GetNewBankFeedAccount();

                        // Don't link a feed account to a company file account until the user has confirmed that it's correct. 
                        // Belt and braces...
                        feedResultBankFeedAccount.AccountId = null;
                        feedResultBankFeedAccount.BankId = bank.Id;
                    }

                    // Update properties of the bank feed account
                    feedResultBankFeedAccount.TranslatorAccountId = feedAccount.TranslatorAccountId;
                    feedResultBankFeedAccount.BankAccountName = feedAccount.BankAccountName;
                    feedResultBankFeedAccount.BankNumber = feedAccount.BankNumber;
                    feedResultBankFeedAccount.BankAccountNumber = feedAccount.BankAccountNumber;
                    feedResultBankFeedAccount.BankAccountType = feedAccount.BankAccountType;
                    feedResultBankFeedAccount.BankCurrencyCode = feedAccount.BankCurrencyCode;
                    feedResultBankFeedAccount.BankAccountFieldPartiallyHeld = feedAccount.BankAccountFieldPartiallyHeld;
                    feedResultBankFeedAccount.RegistrationStatus = feedAccount.RegistrationStatus;
                    feedResultBankFeedAccount.RegistrationStatusLastUpdate = feedAccount.RegistrationStatusLastUpdateUTC;

                    // Update the bank feed account in the database. 
                    bankFeedAccountRepository.AddBankFeedAccount(adapterContext, feedResultBankFeedAccount);
                    // Set on every pass, so commit is true whenever the feed has at least one
                    // account.
                    commit = true;
                }

                adapterContext.Commit();

                if (commit)
                {
                    // Re-read so the returned list includes newly created accounts with their
                    // stored Ids; StoreFeed hands this list on to CreateFeedEvents.
                    feedResultBankFeedAccounts = bankFeedAccountService.GetBankFeedAccountsByTranslatorAccountId(feedResultTranslatorAccountIds);
                }

                return feedResultBankFeedAccounts;
            }
        }
    }
}
