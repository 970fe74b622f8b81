/*
 * Builds one auto-category message for each bank feed account of the current company file, then
 * hands the batch to either an SQS client or a Service Bus client. Both send methods build
 * messages the same way. Each message carries the licence's data file GUID, one correlation id
 * shared by every message of that call, a single feed id taken from the account's translator id,
 * and the historical flag set to true. Errors raised while fetching accounts, building messages or
 * sending them are logged and not rethrown. The public constructor creates its collaborators from
 * the application, and the internal one accepts them directly.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.BankFeeds.AutoCategory;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.AutoCategory
{
    /// <summary>
    /// Implements a WCF service contract.
    /// </summary>
    [RegisterProfiledType(typeof(IBankFeedsAutoCategoryService), ProductCode.Bundles, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IBankFeedsAutoCategoryService))]
    public class BankFeedsAutoCategoryService : Service, IBankFeedsAutoCategoryService
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly ICompanyFile _companyFile;
        private readonly IBankFeedAccountService _bankFeedAccountService;
        private readonly IBankFeedsAutoCategorySqsClient _sqsClient;
        private readonly IBankFeedsAutoCategoryServiceBusClient _serviceBusClient;

        /// <summary>
        /// Resolves the account service through the application for this company file and builds
        /// both queue clients from application settings, so a call to either send method needs no
        /// other setup.
        /// </summary>
        public BankFeedsAutoCategoryService(ICompanyFile companyFile) : base(companyFile)
        {
            _companyFile = companyFile;
            _bankFeedAccountService = Application.CreateService<IBankFeedAccountService>(CompanyFile);
            _sqsClient = new BankFeedsAutoCategorySqsClient(Application);
            _serviceBusClient = new BankFeedsAutoCategoryServiceBusClient(Application);
        }

        // for unit tests
        internal BankFeedsAutoCategoryService(
            ICompanyFile companyFile, 
            IBankFeedAccountService bankFeedAccountService, 
            IBankFeedsAutoCategorySqsClient sqsClient,
            IBankFeedsAutoCategoryServiceBusClient serviceBusClient) : base(companyFile)
        {
            _companyFile = companyFile;
            _bankFeedAccountService = bankFeedAccountService;
            _sqsClient = sqsClient;
            _serviceBusClient = serviceBusClient;
        }

        public void SendAutoCategoryEvents()
        {
            // GetValueOrDefault yields Guid.Empty when the licence has no data file GUID. Messages
            // are still built and sent with that empty id.
            var companyFileGuid = _companyFile.Licence.DataFileGuid.GetValueOrDefault();
            // One id per call, so three feed accounts give three messages that share this
            // correlation id.
            var correlationId = Guid.NewGuid().ToString();

            try
            {
                // Select is lazy. No message exists until the client enumerates the query inside
                // the try block, so errors from building messages are also caught. Each
                // enumeration creates new message objects from the account list returned by this
                // single GetBankFeedAccounts call.
                var messages = _bankFeedAccountService
                    .GetBankFeedAccounts()
                    .Select(bankFeedAccount => new BankFeedsAutoCategoryMessage
                    {
                        CompanyFileId = companyFileGuid,
                        FeedIds = new[] { bankFeedAccount.TranslatorAccountId },
                        CorrelationId = correlationId,
                        ProcessAllHistoricalTransactions = true
                    });

                _sqsClient.SendMessageBatch(messages);
            }
            catch (Exception e)
            {
                // The exception is swallowed, so the caller gets no signal that nothing, or only
                // part, was sent.
                _logger.ErrorException($"Failed to send auto category events for company file {companyFileGuid}", e);
            }
        }

        /// <summary>
        /// Builds the same messages as SendAutoCategoryEvents but routes them to the Service Bus
        /// client, whose send returns no per-message result.
        /// </summary>
        public void SendAutoCategoryEventsToServiceBusQueue()
        {
            var companyFileGuid = _companyFile.Licence.DataFileGuid.GetValueOrDefault();
            var correlationId = Guid.NewGuid().ToString();

            try
            {
                var messages = _bankFeedAccountService
                    .GetBankFeedAccounts()
                    .Select(bankFeedAccount => new BankFeedsAutoCategoryMessage
                    {
                        CompanyFileId = companyFileGuid,
                        FeedIds = new[] { bankFeedAccount.TranslatorAccountId },
                        CorrelationId = correlationId,
                        ProcessAllHistoricalTransactions = true
                    });

                _serviceBusClient.SendMessageBatch(messages);
            }
            catch (Exception e)
            {
                _logger.ErrorException($"Failed to send auto category events for company file {companyFileGuid}", e);
            }
        }

        /// <summary>
        /// Only the Service Bus client is disposed here. The SQS client and the account service are
        /// not.
        /// </summary>
        public void Dispose()
        {
            _serviceBusClient?.Dispose();
        }
    }
}
