/*
 * Contract for sending auto-category messages to an SQS queue as a batch, returning an
 * SqsBatchSendResult typed by the message class rather than nothing.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.Utilities.AwsSqs;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.AutoCategory
{
    public interface IBankFeedsAutoCategorySqsClient
    {
        SqsBatchSendResult<BankFeedsAutoCategoryMessage> SendMessageBatch(IEnumerable<BankFeedsAutoCategoryMessage> messages);
    }
}
