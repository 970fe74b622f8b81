/*
 * Sends auto-match requests for a bank feed to an Azure Storage queue named in the application
 * configuration. The constructor reads and checks the queue settings. Each enqueue parses the
 * connection string, gets the queue reference, serializes an AutoMatchRequest to JSON and adds it,
 * blocking until done. Any failure along that path is rethrown as a HuxleyLiveServicesException.
 */
using System;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Import;

public class AutoMatchQueueHelper : IAutoMatchQueueHelper
{
    private readonly string _queueConnectionString;
    private readonly string _queueName;

    public AutoMatchQueueHelper(Huxley.Services.API.Core.ISAPICompanyFile companyFile)
    {
        // When there are no configuration settings, both fields stay null and no exception is
        // raised here. The failure then shows up only on enqueue, wrapped by its catch.
        if (companyFile.Application.ConfigurationSettings != null)
        {
            var settings = companyFile.Application.ConfigurationSettings;
            _queueConnectionString = settings.BankFeedsAutoMatchQueueConnectionString;
            _queueName = settings.BankFeedsAutoMatchQueueName;

            if (string.IsNullOrEmpty(_queueName) || string.IsNullOrEmpty(_queueConnectionString))
            {
                throw new HuxleyLiveServicesException(
                    ExceptionCodes.ConfigurationErrorForBankFeedsAutoMatcherQueueSettings,
                    "Invalid configuration for Bank Feeds Auto Approval Storage Queue");
            }
        }
    }

    public void EnqueueMessageToAutoApprovalQueue(Guid companyFileId, string translatorAccountId)
    {
        try
        {
            CloudQueue queue = GetQueue();
            // Each call sends a one-element FeedIds array and a fresh MessageId, so repeated calls
            // for the same feed produce distinct messages.
            CloudQueueMessage cloudMessage = new CloudQueueMessage(JsonConvert.SerializeObject(new AutoMatchRequest { CompanyFileId = companyFileId, FeedIds = new []{translatorAccountId}, MessageId = Guid.NewGuid().ToString()}));
            queue.AddMessageAsync(cloudMessage).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            throw new HuxleyLiveServicesException(ExceptionCodes.BankFeedAutoMatcherMessageNotEnqueued, ex);
        }
    }

    private CloudQueue GetQueue()
    {
        // GetQueueReference does not create the queue, so a queue that does not exist fails on
        // add.
        return GetStorageAccount().CreateCloudQueueClient().GetQueueReference(_queueName);
    }

    private CloudStorageAccount GetStorageAccount()
    {
        return CloudStorageAccount.Parse(_queueConnectionString);
    }
}

/// <summary>
/// The JSON message body; Newtonsoft serializes these property names as written.
/// </summary>
public class AutoMatchRequest
{
    public Guid CompanyFileId { get; set; }
    public string[] FeedIds { get; set; }
    public string MessageId { get; set; }
}
