/*
 * Wraps an SQS client created from the application's auto-category SQS settings. It sends message
 * batches, logs the outcome and returns the batch result to the caller. Sending throws
 * InvalidOperationException, after logging, when no underlying client is held. Unlike the Service
 * Bus wrapper, it reports the successful and failed counts from the returned result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.AwsSqs;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.AutoCategory
{
    public class BankFeedsAutoCategorySqsClient : ServiceBase, IBankFeedsAutoCategorySqsClient
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger(); 
        private readonly ISqsClient _sqsClient;

        public BankFeedsAutoCategorySqsClient(IApplication application) : base(application)
        {
            var settings = Application.ConfigurationSettings.BankFeedsAutoCategorySqsSettings;
            // The result is not checked here. A missing client is detected on each send instead.
            _sqsClient = SqsClient.Create(settings);
        }
        
        // for unit tests
        internal BankFeedsAutoCategorySqsClient(IApplication application, ISqsClient sqsClient) : base(application)
        {
            _sqsClient = sqsClient;
        }

        public SqsBatchSendResult<BankFeedsAutoCategoryMessage> SendMessageBatch(IEnumerable<BankFeedsAutoCategoryMessage> messages)
        {
            if (_sqsClient is null)
            {
                const string errorMessage = "AutoCategory SQS client is not configured. Please check the SQS settings.";
                _logger.Error(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
            // Any throw from the send propagates before logging, so no result is logged or
            // returned.
            var result = _sqsClient.SendMessageBatch(messages);
            LogResult(messages, result);
           
            // The result is returned so callers can inspect which messages failed. The
            // auto-category service discards it.
            return result;
        }

        private void LogResult(IEnumerable<BankFeedsAutoCategoryMessage> messages, SqsBatchSendResult<BankFeedsAutoCategoryMessage> result)
        {
            var firstMessage = messages.FirstOrDefault();
            // An empty batch logs nothing, even if the result holds entries.
            if (firstMessage == null)
            {
                return;
            }

            var companyFileId = firstMessage.CompanyFileId;
            // Successes are logged every time; failures are logged as an error only when at least
            // one message failed. The company file id comes from the first message only.
            _logger.Information($"Published {result.SuccessfulMessages.Count} auto category messages for company file {companyFileId}");
            if (result.FailedMessages.Count > 0)
            {
                _logger.Error($"Failed to send {result.FailedMessages.Count} auto category messages for company file {companyFileId}");
            }
        }
    }
}
