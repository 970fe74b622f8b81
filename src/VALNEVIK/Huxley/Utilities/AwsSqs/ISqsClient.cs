/*
 * Contract for sending messages in batches and reporting which succeeded.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities.AwsSqs
{
    public interface ISqsClient
    {
        SqsBatchSendResult<T> SendMessageBatch<T>(IEnumerable<T> messages);
    }
}
