/*
 * Wraps a Service Bus client created from the application's auto-category Service Bus settings. It
 * forwards message batches to that client and then logs how many were passed in. Sending throws
 * InvalidOperationException, after logging the error, when no underlying client is held. Dispose
 * passes through to the wrapped client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.AzureQueue;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.AutoCategory
{
    public class BankFeedsAutoCategoryServiceBusClient : ServiceBase, IBankFeedsAutoCategoryServiceBusClient
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger(); 
        private readonly IIdentityServiceBusClient _serviceBusClient;

        public BankFeedsAutoCategoryServiceBusClient(IApplication application) : base(application)
        {
            var settings = Application.ConfigurationSettings.BankFeedsAutoCategoryServiceBusSettings;
            // The result is not checked here. A missing client is detected on each send instead.
            _serviceBusClient = IdentityServiceBusClient.Create(settings);
        }
        
        // for unit tests
        internal BankFeedsAutoCategoryServiceBusClient(IApplication application, IIdentityServiceBusClient serviceBusClient) : base(application)
        {
            _serviceBusClient = serviceBusClient;
        }

        public void SendMessageBatch(IEnumerable<BankFeedsAutoCategoryMessage> messages)
        {
            if (_serviceBusClient is null)
            {
                const string errorMessage = "AutoCategory Service Bus client is not configured. Please check the Service Bus settings.";
                _logger.Error(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
            // A throw from this send propagates and skips the log step below.
            _serviceBusClient.SendMessageBatch(messages);
            // The count logged is the number of messages supplied, not a count confirmed by the
            // bus.
            LogResult(messages);
        }

        public void Dispose()
        {
            _serviceBusClient?.Dispose();
        }

        /// <summary>
        /// The query may be enumerated again here, once by FirstOrDefault and once by Count.
        /// </summary>
        private void LogResult(IEnumerable<BankFeedsAutoCategoryMessage> messages)
        {
            var firstMessage = messages.FirstOrDefault();
            // An empty batch logs nothing. Otherwise the company file id in the log comes from the
            // first message only.
            if (firstMessage == null)
            {
                return;
            }

            _logger.Information($"Published {messages.Count()} auto category messages for company file {firstMessage.CompanyFileId}");
        }
    }
}
