/*
 * Checks that the auto-category service places one message per bank feed account on a queue,
 * either Amazon SQS or a Service Bus queue. Each test first creates two feed accounts through the
 * account service. The queue is emptied before sending so that leftovers from earlier runs are not
 * counted. The message bodies must each carry one feed id, the company file GUID,
 * processAllHistoricalTransactions set to true, and a correlation id shared by the whole send.
 * Another test removes the SQS settings and expects the failure to be logged to standard error
 * instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Utilities.AzureQueue;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    public class AutoCategoryTests
    {
        private const string Service = "IBankFeedsAutoCategoryService";

        [Fact]
        public void SendAutoCategoryEventsPutsOneMessageAFeedAccountOnTheSqsQueue()
        {
            var host = HostWithTwoFeedAccounts();
            var settings = ((HuxleyConfigurationSettings)host.Application.ConfigurationSettings).BankFeedsAutoCategorySqsSettings;
            using var sqs = new AmazonSQSClient(new BasicAWSCredentials(settings.AccessKey, settings.SecretKey), new AmazonSQSConfig { ServiceURL = settings.ServiceUrl, AuthenticationRegion = settings.Region });
            // Draining first leaves only this send's messages to be read back.
            Drain(sqs, settings.QueueUrl);

            Assert.Null(host.Send(Service, "SendAutoCategoryEvents"));

            AssertMessages(host, Drain(sqs, settings.QueueUrl));
        }

        [Fact]
        public void SendAutoCategoryEventsToServiceBusQueuePutsOneMessageAFeedAccountOnTheServiceBusQueue()
        {
            var host = HostWithTwoFeedAccounts();
            var queue = IdentityServiceBusClient.Queue(((HuxleyConfigurationSettings)host.Application.ConfigurationSettings).BankFeedsAutoCategoryServiceBusSettings.QueueName);
            // Clearing first leaves only this send's messages in the queue.
            queue.Clear();

            Assert.Null(host.Send(Service, "SendAutoCategoryEventsToServiceBusQueue"));

            AssertMessages(host, queue.ToList());
        }

        [Fact]
        public void WithoutSqsSettingsTheSendIsLoggedAsFailedAndDoesNotThrow()
        {
            var host = HostWithTwoFeedAccounts();
            ((HuxleyConfigurationSettings)host.Application.ConfigurationSettings).BankFeedsAutoCategorySqsSettings = null;
            // Standard error goes to a synchronized writer for the call and is restored in
            // finally, so a failed assertion does not leave later tests writing into this log.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                Assert.Null(host.Send(Service, "SendAutoCategoryEvents"));
            }
            finally
            {
                Console.SetError(error);
            }

            // The logged failure must name the company file's GUID.
            Assert.Contains("Failed to send auto category events for company file " + host.CompanyFile.Licence.DataFileGuid, log.ToString());
        }

        private static TestHost HostWithTwoFeedAccounts()
        {
            var host = new TestHost();
            // Two feed ids, so two messages are expected per send.
            host.Send("IBankFeedAccountService", "GetExistingOrCreateNewBankFeedAccount", new { FeedId = "FEED-1", InstitutionName = "Harbour Bank" });
            host.Send("IBankFeedAccountService", "GetExistingOrCreateNewBankFeedAccount", new { FeedId = "FEED-2", InstitutionName = "Harbour Bank" });
            return host;
        }

        private static void AssertMessages(TestHost host, List<string> bodies)
        {
            // Messages are sorted by feed id because queues do not guarantee delivery order.
            var messages = bodies.Select(JObject.Parse).OrderBy(message => (string)message["feedIds"][0]).ToList();
            Assert.Equal(new[] { "FEED-1", "FEED-2" }, messages.Select(message => (string)message["feedIds"].Single()));
            Assert.All(messages, message => Assert.Equal(host.CompanyFile.Licence.DataFileGuid, (Guid)message["companyFileId"]));
            Assert.All(messages, message => Assert.True((bool)message["processAllHistoricalTransactions"]));
            // Every message of one send must share a single correlation id.
            Assert.Single(messages.Select(message => (string)message["correlationId"]).Distinct());
        }

        private static List<string> Drain(AmazonSQSClient sqs, string queueUrl)
        {
            var bodies = new List<string>();
            List<Message> received;
            do
            {
                // Receives up to ten messages per request, the SQS limit. A null Messages list
                // counts as empty, and the loop ends at the first empty receive.
                received = sqs.ReceiveMessageAsync(new ReceiveMessageRequest { QueueUrl = queueUrl, MaxNumberOfMessages = 10 }).GetAwaiter().GetResult().Messages ?? new List<Message>();
                foreach (var message in received)
                {
                    bodies.Add(message.Body);
                    // Each message is deleted after it is read so the queue is empty for the next
                    // run.
                    sqs.DeleteMessageAsync(queueUrl, message.ReceiptHandle).GetAwaiter().GetResult();
                }
            }
            while (received.Count > 0);

            return bodies;
        }
    }
}
