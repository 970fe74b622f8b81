/*
 * Serializes messages to JSON and sends them to one SQS queue in chunks. It then sorts each
 * message into succeeded or failed by the entry id SQS returns. Create gives null when there is no
 * queue URL; the private constructor makes Create the only way to build one.
 */
using System.Collections.Generic;
using System.Linq;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;
using Newtonsoft.Json;

namespace VALNEVIK.Huxley.Utilities.AwsSqs
{
    /// <summary>
    /// Sends messages as their JSON to the SQS queue the settings name, ten to a request, the most SQS takes.
    /// </summary>
    public class SqsClient : ISqsClient
    {
        private const int BatchSize = 10;
        private readonly IAmazonSQS _sqs;
        private readonly string _queueUrl;

        private SqsClient(IAmazonSQS sqs, string queueUrl)
        {
            _sqs = sqs;
            _queueUrl = queueUrl;
        }

        /// <summary>
        /// Null when there are no settings or they name no queue.
        /// </summary>
        public static ISqsClient Create(SqsSettings settings)
        {
            if (string.IsNullOrEmpty(settings?.QueueUrl))
            {
                return null;
            }

            var config = new AmazonSQSConfig { ServiceURL = settings.ServiceUrl, AuthenticationRegion = settings.Region };
            var credentials = new BasicAWSCredentials(settings.AccessKey, settings.SecretKey);
            return new SqsClient(new AmazonSQSClient(credentials, config), settings.QueueUrl);
        }

        public SqsBatchSendResult<T> SendMessageBatch<T>(IEnumerable<T> messages)
        {
            var result = new SqsBatchSendResult<T>();
            // Chunk yields arrays, so batch[...] below indexes back into the same chunk. For
            // example, 23 messages give chunks of 10, 10 and 3, and empty input sends nothing.
            foreach (var batch in messages.Chunk(BatchSize))
            {
                // Each entry id is its index within the chunk, "0" to "9", which keeps ids unique
                // within one request.
                var request = new SendMessageBatchRequest
                {
                    QueueUrl = _queueUrl,
                    Entries = batch.Select((message, i) => new SendMessageBatchRequestEntry(i.ToString(), JsonConvert.SerializeObject(message))).ToList()
                };
                // If this call throws, the exception propagates and the results gathered for
                // earlier chunks are not returned.
                var response = _sqs.SendMessageBatchAsync(request).GetAwaiter().GetResult();

                // A null list counts as no entries. Id "2" in the third chunk maps back to the
                // 23rd message.
                result.SuccessfulMessages.AddRange((response.Successful ?? new List<SendMessageBatchResultEntry>()).Select(entry => batch[int.Parse(entry.Id)]));
                result.FailedMessages.AddRange((response.Failed ?? new List<BatchResultErrorEntry>()).Select(entry => batch[int.Parse(entry.Id)]));
            }

            return result;
        }
    }
}
