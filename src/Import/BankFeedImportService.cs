using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.Services.BankFeeds.Import;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Education;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.Core;
using System;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Import
{
	[RegisterProfiledType(typeof(IBankFeedImportService), ProductCode.Core, ComplianceRegion.International)]
	[EndpointContract(typeof(IBankFeedImportService))]
	public class BankFeedImportService : Service, IBankFeedImportService
	{
		private readonly IRepositoryFactoryManager _factory;
		private readonly IBankFeedImportTranslator _translator;
		private readonly IBankFeedsHelper _bankFeedsHelper;
		private readonly IBankFeedFileImportHelper _fileImportHelper;
		private readonly IImportBankFeedDataRowParser _parser;
		private readonly IBankFeedsRepository _bankFeedsRepository;
		private const string CREDIT_CARD_TYPE = "credit card";
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Initialises a new instance of the <see cref="BankFeedImportService"/> class
		/// </summary>
		/// <param name="cf"></param>
		public BankFeedImportService(ICompanyFile cf) : this(cf, RepositoryFactoryManager.Instance, new BankFeedImportTranslator(cf, RepositoryFactoryManager.Instance), new BankFeedsHelper(cf, RepositoryFactoryManager.Instance), new BankFeedFileImportHelper(cf, RepositoryFactoryManager.Instance), ImportBankFeedDataRowParser.Instance)
		{
		}

		internal BankFeedImportService(ICompanyFile companyFile,
			IRepositoryFactoryManager factory, IBankFeedImportTranslator translator, IBankFeedsHelper bankFeedsHelper, IBankFeedFileImportHelper fileImportHelper, IImportBankFeedDataRowParser parser) : base(companyFile)
		{
			_factory = factory;
			_translator = translator;
			_bankFeedsHelper = bankFeedsHelper;
			_fileImportHelper = fileImportHelper;
			_bankFeedsRepository = factory.CreateRepository<IBankFeedsRepository>();
			_parser = parser;
		}

		/// <summary>
		/// Imports a bank feed file into a bank account
		/// </summary>
		/// <param name="accountId"></param>
		/// <param name="transactions"></param>
		internal void Import(int accountId, IEnumerable<VALNEVIK.Huxley.API.BankFeeds.IBankFeedImportTransaction> transactions)
		{
			using (var tsc = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
			using (var context = _factory.CreateAdapterContext(CompanyFile.Connection))
			{
				// get the bank feed account associated with the acctID if if it exists
				var bankFeedsAccountRepository = _factory.CreateRepository<IBankFeedAccountRepository>();
				// SingleOrDefault throws if more than one feed account is linked to the account
				// id. The cast gives null if the result is not an ISAPIBankFeedAccount, and in
				// that case a new feed account is created.
				var bankFeedAccount = bankFeedsAccountRepository.GetBankFeedAccountsByAccountIds(context, new[] { accountId }).SingleOrDefault() as ISAPIBankFeedAccount;
				if (bankFeedAccount == null)
				{
					var account = CompanyFile.Application.CreateService<IAccountService>(CompanyFile).GetItemById(accountId);
					if (account == null)
					{
						throw new ArgumentException("Account does not exists", "accountId");
					}

					// create the bank if necessary
					var bankRepository = _factory.CreateRepository<IBankRepository>();
					var bank = _translator.ToBank(account);
					var existingBank = bankRepository.GetBankByCode(context, new[] { bank.Code }).SingleOrDefault();
					if (existingBank == null)
					{
						bankRepository.AddBank(context, bank);
						// The commit comes before the re-read so that the lookup by code finds the
						// bank just added with its stored identity.
						context.Commit();
						existingBank = bankRepository.GetBankByCode(context, new[] { bank.Code }).SingleOrDefault();
					}
					// create the bank feed account
					bankFeedAccount = _translator.ToBankFeedAccount(existingBank, account);
					bankFeedsAccountRepository.AddBankFeedAccount(context, bankFeedAccount);
					// Committed before the re-read for the same reason. Single() then expects
					// exactly one feed account for the account id and throws if there are none or
					// several.
					context.Commit();
					// get the account we have just inserted
					bankFeedAccount = (ISAPIBankFeedAccount)bankFeedsAccountRepository.GetBankFeedAccountsByAccountIds(context, new[] { accountId }).Single();
				}
				// create the transactions
				var bankFeedEvent = _translator.ToBankFeedEvent(bankFeedAccount, transactions);
				_factory.CreateRepository<IBankFeedsRepository>().AddBankFeedEventWithTransactions(context, new[] { bankFeedEvent });
				context.Commit();
				tsc.Complete();
			}
		}

		/// <summary>
		/// Imports a bank feed file into a bank account
		/// </summary>
		/// <param name="accountId"></param>
		/// <param name="fileContent"></param>
		public void Import(int accountId, string fileContent)
		{
			var transactions = _parser.ToTransactions(fileContent);
			Import(accountId, transactions);
		}

		/// <summary>
		/// Imports a bank feed file into a bank account
		/// </summary>
		/// <param name="bankFeedImportObject"></param>
		public int Import(VALNEVIK.Huxley.API.BankFeeds.IBankFeedImportObject bankFeedImportObject)
		{
			var numberOfImportedTransactions = 0;
			var bankTransactionAggregator = new BankTransactionAggregator();
			var fileUid = Guid.Empty;

			using (var tsc = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
			using (var context = _factory.CreateAdapterContext(CompanyFile.Connection))
			{
				// The data file guid is read inside the scope, but it is only used after the scope
				// closes, for the uncoded-transactions event; it falls back to Guid.Empty when the
				// licence has none.
				fileUid = CompanyFile.Licence.DataFileGuid ?? Guid.Empty;
				var bankFeedAccount = GetExistingOrCreateNewBankFeedAccount(context, bankFeedImportObject);

				var transactions = _bankFeedsHelper.GetDistinctBankFeedImportTransactions(bankFeedImportObject.Account.Transactions);
				// Duplicates inside the batch are removed first, then transactions already stored
				// for this feed account are dropped. The list is materialised so the Count check
				// and the loop below each enumerate it only once.
				transactions = RemoveDuplicatedTransactions(context, transactions, bankFeedAccount.AccountId).ToList();

				var bankFeedEvent = _bankFeedsHelper.ToBankFeedEvent(bankFeedAccount, bankFeedImportObject);
				// only process transactions if there are ones we have not imported yet
				if (transactions.Count > 0)
				{
					// The feed account is taken as AUD unless its bank currency is NZD or its
					// country is NZ; a match on either one (case-insensitive) makes it non-AUD.
					var isCurrencyAud = (String.Compare(bankFeedAccount.BankCurrencyCode, "NZD", StringComparison.OrdinalIgnoreCase) != 0) && (String.Compare(bankFeedAccount.CountryCode, "NZ", StringComparison.OrdinalIgnoreCase) != 0);

					var mostRecentTransactionDate = DateTime.MinValue;
					foreach (var transaction in transactions)
					{
						var bankFeedTransaction = _bankFeedsHelper.ToBankFeedEventTransaction(transaction, isCurrencyAud);
						bankFeedEvent.AddBankFeedTransaction(bankFeedTransaction);
						// Keeps the running maximum. Starting from DateTime.MinValue means any
						// real date replaces it, so with dates of 3rd and 5th the result is the
						// 5th.
						mostRecentTransactionDate = mostRecentTransactionDate > transaction.Date ? mostRecentTransactionDate : transaction.Date;
						numberOfImportedTransactions++;
						bankTransactionAggregator.AddUnmatchedTransaction(transaction.Date);
					}

					// When the feed supplies a balance but no balance date, the newest transaction
					// date stands in for it; otherwise the supplied balance date is used, even if
					// it is null.
					bankFeedEvent.BalanceDate = bankFeedImportObject.Account.Balance.HasValue && !bankFeedImportObject.Account.BalanceDate.HasValue
						? mostRecentTransactionDate
						: bankFeedImportObject.Account.BalanceDate;

					// create the transactions
					_bankFeedsRepository.AddBankFeedEventWithTransactions(context, new[] { bankFeedEvent });

					// Update last bank feed request for homepage 
					var settingsService = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
					var intCompanySettings = (IIntCompanySettings)settingsService.GetSettings();

					intCompanySettings.BankFeedLastRequest = DateUtility.NowForServices();
					settingsService.SetSettings(intCompanySettings);
				}
				// This commit and Complete run even when no transactions are new, so feed account
				// creation or updates made above are still saved.
				context.Commit();
				tsc.Complete();
			}


			// The event is raised only after the transaction scope has been disposed, so it
			// describes committed data; a failure to emit cannot roll back the import.
			if (numberOfImportedTransactions > 0)
			{
				var @event = TransactionEventFactory.CreateUncodedTransactionsEvent(fileUid, bankTransactionAggregator);
				new EmitBankFeedEventHelper(CompanyFile, Logger).TryEmitBankFeedEvent(@event);
			}

			return numberOfImportedTransactions;
		}

		/// <summary>
		/// Imports a bank feed CSV into a business track bank account
		/// </summary>
		/// <param name="accountId">Id of the account feed is to be imported into</param>
		/// <param name="fileName">File name</param>
		/// <param name="data">Data to be imported</param>
		/// <param name="dateFormat">Date format of the csv file</param>
		/// <returns>BankFeedImportResult</returns>
		public int Import(int accountId, string fileName, IBankFeedFileImportObject data, ImportDateFormat dateFormat)
		{
			var numberOfImportedTransactions = 0;
			var bankTransactionAggregator = new BankTransactionAggregator();
			var fileUid = Guid.Empty;

			// Get oldest and latest dates from collection
			DateTime? minDate = null;
			DateTime? maxDate = null;
		    var statementLines = data.BankStatementLines.ToList();

            // An empty file returns before any transaction scope is opened or any feed account is
            // created.
            if (statementLines.Count == 0)
            {
                return 0;
            }

            // Both ends are taken from the sorted list. This range limits the existing
            // transactions fetched for duplicate checks to the span covered by the file.
            var dates = statementLines.Select(x => x.Date).OrderBy(x => x.Date).ToList();
            minDate = dates.FirstOrDefault();
            maxDate = dates.LastOrDefault();
		
			using (var tsc = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
			using (var context = _factory.CreateAdapterContext(CompanyFile.Connection))
			{
				fileUid = CompanyFile.Licence.DataFileGuid ?? Guid.Empty;
				// get the bank feed account associated with the account id if it exists
				var bankFeedAccount = GetExistingOrCreateNewBankFeedAccount(context, accountId);

				// get existing transactions from the bank for duplication & matching checks
				var existingTransactions = _bankFeedsRepository.GetBankFeedTransactionsInDateRange(context, minDate, maxDate, accountId);

				// get the conversion date so we can exclude transactions prior to it
				var companyConversionDate = CompanyFile.AccountingProperties.ConvertDate;
				var companyPrefs = (IIntCompanyPreferences)CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile).GetPreferences();
				// The lock date applies only when period locking is switched on; otherwise null is
				// passed and only the conversion date filters lines.
				var companyLockDate = companyPrefs.LockPeriods ? companyPrefs.LockDate : (DateTime?) null;

				// Lines dated before the conversion date or the lock date are dropped before the
				// duplicate check, so they are never counted as imported.
				var cleanedStatementLines = _fileImportHelper.ExcludeTransactionsPriorToConversionAndLockDate(statementLines, companyConversionDate, companyLockDate);

				// remove transactions where they are duplicated or already exist from fuzzy logic
				var newTransactions = _fileImportHelper.GetNewBankFeedImportTransactions(cleanedStatementLines, existingTransactions.ToList());

				var bankFeedEvent = _fileImportHelper.ToBankFeedEvent(bankFeedAccount);

				// only process transactions if there are ones we have not imported yet
				if (newTransactions.Count > 0)
				{
					foreach (var statementImportTransaction in newTransactions)
					{
						var bankFeedTransaction = _fileImportHelper.ToBankFeedEventTransaction(statementImportTransaction);
						bankFeedEvent.AddBankFeedTransaction(bankFeedTransaction);
						numberOfImportedTransactions++;
						bankTransactionAggregator.AddUnmatchedTransaction(statementImportTransaction.Date);
					}

					// Record the highest balance date as our BalanceDate
					bankFeedEvent.BalanceDate = newTransactions
						.OrderByDescending(x => x.Date)
						.Select(x => x.Date)
						.FirstOrDefault();

					_bankFeedsRepository.AddBankFeedEventWithTransactions(context, new[] { bankFeedEvent });
					context.Commit();
				}

				// given we need the event and entry IDs created above, but added these using the AddBankFeedFileImportInformation method
				// (which relies on having the file name and number of entries imported as arguments in.)
				if (numberOfImportedTransactions > 0)
				{
					var feedImportInformation = _fileImportHelper.ToBankFeedImportInformation(bankFeedEvent.Id, fileName, newTransactions);

					_bankFeedsRepository.AddBankFeedImportInformation(context, new[] { feedImportInformation });
					context.Commit();

					// Enqueue message to auto-approve BanktT for CSV only
					if (CompanyFile.IsOnlineFile)
					{
						var autoMatchQueueHelper = new AutoMatchQueueHelper(CompanyFile);
						autoMatchQueueHelper.EnqueueMessageToAutoApprovalQueue(fileUid, bankFeedAccount.TranslatorAccountId);
					}
				}
				tsc.Complete();
			}

			if (numberOfImportedTransactions > 0)
			{
				var @event = TransactionEventFactory.CreateUncodedTransactionsEvent(fileUid, bankTransactionAggregator);
				new EmitBankFeedEventHelper(CompanyFile, Logger).TryEmitBankFeedEvent(@event);
			}

			return numberOfImportedTransactions;
		}

		/// <summary>
		/// Returns bank feed import information by account id
		/// </summary>
		/// <returns></returns>
		public IEnumerable<VALNEVIK.Huxley.API.BankFeeds.IBankFeedImportInformation> GetBankFeedImportInformation(int accountId)
		{
			using (new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
			using (var context = _factory.CreateAdapterContext(CompanyFile.Connection))
			{
				// Called for its checks only: it throws if the account is missing or is not a bank
				// or credit card account.
				GetAccount(accountId);

				var bankFeedsRepository = _factory.CreateRepository<IBankFeedsRepository>();
				return bankFeedsRepository.GetBankFeedImportInformationByAccountId(context, accountId);
			}
		}

		/// <summary>
		/// Gets the Bank Feed Import Transactions By Bank Feed Event Id
		/// </summary>
		/// <param name="bankFeedEventId"></param>
		/// <returns></returns>
		public IEnumerable<VALNEVIK.Huxley.API.BankFeeds.IBankFeedTransactionLine> GetBankFeedImportTransactions(int bankFeedEventId)
		{
			// No transaction scope is opened here, unlike the other read above.
			using (var context = _factory.CreateAdapterContext(CompanyFile.Connection))
			{
				var bankFeedsRepository = _factory.CreateRepository<IBankFeedsRepository>();
				return bankFeedsRepository.GetBankFeedImportTransactionsByBankFeedEventId(context, bankFeedEventId);
			}
		}

				/// <summary>
				/// Deletes bank feed import information and transactions for given bank feed event
				/// </summary>
				/// <param name="bankFeedEventId"></param>
				public void DeleteImportInformationAndTransactions(int bankFeedEventId)
				{
					var bankFeedsService = CompanyFile.Application.CreateService<ISAPIBankFeedsService>(CompanyFile);
					bankFeedsService.DeleteImportInformationAndTransactions(bankFeedEventId);
				}

		/// <summary>
		/// Remove duplicated transactions, takes the id from the Translator currently
		/// </summary>
		/// <param name="transactions"></param>
		/// <param name="accountId">optional value to identify a specific account</param>
		private IEnumerable<VALNEVIK.Huxley.API.BankFeeds.IBankFeedImportTransaction> RemoveDuplicatedTransactions(IAdapterContext context, IEnumerable<VALNEVIK.Huxley.API.BankFeeds.IBankFeedImportTransaction> transactions, int? accountId)
		{
			// The (TransactionId, Date, Amount) tuples rely on Tuple's value equality, so Distinct
			// drops exact repeats before the repository lookup; two lines that share an id but
			// differ in date or amount are both sent.
			var uniqueTransactions = transactions
				.Select(transaction => new Tuple<string, DateTime, decimal>(transaction.TransactionId, transaction.Date, transaction.Amount))
				.Distinct().ToArray();

			var transactionIds = transactions.Select(transaction => transaction.TransactionId).ToHashSet();

			var existingTransactions = _bankFeedsRepository.GetExistingBankFeedTransactions(context, uniqueTransactions, accountId).ToList();
			// An existing transaction is flagged as an id duplicate only when its translator id
			// matches an incoming TransactionId; the helper uses this flag when it decides which
			// incoming transactions are new.
			existingTransactions.ForEach(transaction => transaction.IsIdDuplicated = transactionIds.Contains(transaction.TranslatorTransactionId));

			return _bankFeedsHelper.GetNewBankFeedImportTransactions(transactions.ToList(), existingTransactions);
		}

		#region private methods

		private IAccount GetAccount(int accountId)
		{
			var account = CompanyFile.Application.CreateService<IAccountService>(CompanyFile).GetItemById(accountId);
			if (account == null)
			{
				throw new ArgumentException("Account does not exists", "accountId");
			}

			// Only bank and credit card sub-types may carry feed imports; any other sub-type
			// throws.
			if (account.SubType != SubAccountType.Bank && account.SubType != SubAccountType.CreditCard)
			{
				throw new HuxleyApplicationException("Cannot get import information for any account other than bank or credit card");
			}

			return account;
		}

		/// <summary>
		/// Gets an existing bank feed account associated with the company file and account or creates a new one from the account
		/// Should always return the account, but might need to lookup by the guid if we have duplicates
		/// </summary>
		/// <param name="context"></param>
		/// <param name="accountId"></param>
		/// <returns></returns>
		private ISAPIBankFeedAccount GetExistingOrCreateNewBankFeedAccount(IAdapterContext context, int accountId)
		{
			var repository = _factory.CreateRepository<IBankFeedAccountRepository>();
			// get the bank feed account associated with the acctID if if it exists
			var bankFeedAccount = repository.GetBankFeedAccountsByAccountIds(context, new[] { accountId }).SingleOrDefault() as ISAPIBankFeedAccount;
			if (bankFeedAccount == null)
			{
				// create the bank feed account as it didn't exist
				var account = GetAccount(accountId);

				bankFeedAccount = _fileImportHelper.ToNewBankFeedAccount(account, null);

				repository.AddBankFeedAccount(context, bankFeedAccount);
				context.Commit();

				// get the account we have just inserted
				bankFeedAccount = (ISAPIBankFeedAccount)repository.GetBankFeedAccountsByAccountIds(context, new[] { account.Id }).Single();
			}

			return bankFeedAccount;
		}

		/// <summary>
		/// Gets an existing bank feed account associated with the company file and translator account id, or creates a new one as well as the bank it links to if necessary
		/// Should always return the account, but might need to lookup by the guid if we have duplicates
		/// </summary>
		/// <param name="context"></param>
		/// <param name="bankFeedImportObject"></param>
		/// <returns></returns>
		private ISAPIBankFeedAccount GetExistingOrCreateNewBankFeedAccount(IAdapterContext context, VALNEVIK.Huxley.API.BankFeeds.IBankFeedImportObject bankFeedImportObject)
		{
			var repository = _factory.CreateRepository<IBankFeedAccountRepository>();
			// Get bank feed account for translator account id
			var bankFeedAccount = repository.GetBankFeedAccountsByTranslatorAccountId(context, new[] { bankFeedImportObject.FeedId }).SingleOrDefault();
			if (bankFeedAccount == null)
			{
				// Create new account as it doesn't exist
				// check bank name is valid
				if (String.IsNullOrWhiteSpace(bankFeedImportObject.Account.InstitutionName))
				{
					var validationResults = new List<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>
				{
					new ValidationResult(ValidationCodes.MissingMandatoryValue, VALNEVIK.Huxley.API.Core.Validation.Severity.Validation)
					{
						BusinessObject = bankFeedImportObject.Account.InstitutionName,
						PropertyName = "InstitutionName",
						Severity = VALNEVIK.Huxley.API.Core.Validation.Severity.Validation
					}
				};
					throw new HuxleyValidationException(validationResults);
				}
				// Create bank as it does not exist
				var bank = GetExistingOrCreateNewBank(context, bankFeedImportObject.Account.InstitutionName);
				var newBankFeedAccount = _bankFeedsHelper.ToNewBankFeedAccount(bank, bankFeedImportObject);

				// Create bank feed account
				repository.AddBankFeedAccount(context, newBankFeedAccount);
				context.Commit();

				// Reload account from database
				bankFeedAccount = repository.GetBankFeedAccountsByTranslatorAccountId(context, new[] { bankFeedImportObject.FeedId }).SingleOrDefault();
			}
			else
			{
				bankFeedAccount = UpdateExistingBankFeedAccount(context, repository, bankFeedAccount, bankFeedImportObject);
			}
			return bankFeedAccount;
		}

		/// <summary>
		/// Checks whether import object has different account info from existing bank feed account
		/// Updates database and reloads account if any difference
		/// </summary>
		/// <param name="bankFeedAccountRepository"></param>
		/// <param name="context"></param>
		/// <param name="bankFeedAccount"></param>
		/// <param name="bankFeedImportObject"></param>
		/// <returns></returns>
		private ISAPIBankFeedAccount UpdateExistingBankFeedAccount(IAdapterContext context, IBankFeedAccountRepository bankFeedAccountRepository,
			ISAPIBankFeedAccount bankFeedAccount, VALNEVIK.Huxley.API.BankFeeds.IBankFeedImportObject bankFeedImportObject)
		{
			// Any change in account details, or a registration status other than "active" in any
			// casing, leads to a rewrite. RegistrationStatus must not be null here, or ToLower
			// throws.
			if (
				bankFeedAccount.BankAccountName != bankFeedImportObject.Account.Name ||
				bankFeedAccount.BankAccountNumber != bankFeedImportObject.Account.Number ||
				bankFeedAccount.BankAccountType != bankFeedImportObject.Account.Type ||
				bankFeedAccount.BankNumber != bankFeedImportObject.Account.BSB ||
				bankFeedAccount.CountryCode != bankFeedImportObject.Account.Country ||
				bankFeedAccount.BankCurrencyCode != bankFeedImportObject.Account.Currency ||
				bankFeedAccount.RegistrationStatus.ToLower() != "active")
			{

				var updatedBankFeedAccount = _bankFeedsHelper.UpdateBankFeedAccount(bankFeedAccount, bankFeedImportObject);
				// The repository's add call is used to save the updated record as well; the
				// updated object is returned as it is, without reloading it.
				bankFeedAccountRepository.AddBankFeedAccount(context, updatedBankFeedAccount);
				context.Commit();
				return updatedBankFeedAccount;
			}
			return bankFeedAccount;
		}

		private ISAPIBank GetExistingOrCreateNewBank(IAdapterContext context, string institutionName)
		{
			var bankRepository = _factory.CreateRepository<IBankRepository>();
			// Banks are looked up by name, and FirstOrDefault takes the first match when several
			// banks share that name.
			var bank = bankRepository.GetBankByName(context, new[] { institutionName }).FirstOrDefault();
			if (bank == null)
			{
				var newBank = _bankFeedsHelper.ToBank(institutionName);
				bankRepository.AddBank(context, newBank);
				context.Commit();
				bank = bankRepository.GetBankByName(context, new[] { institutionName }).FirstOrDefault();
			}
			return bank;
		}

		#endregion

		/// <summary>
		/// Get a new bank feed file import object, for users to put imports into a consistent shape for import
		/// </summary>
		/// <returns></returns>
		public IBankFeedFileImportObject GetNewBankFeedFileImportObject()
		{
			return new BankFeedFileImportObject();
		}
	}
}
