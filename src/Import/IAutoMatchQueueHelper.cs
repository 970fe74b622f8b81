/*
 * Contract that queues a message for auto-approval, given a company file id and a
 * translatorAccountId.
 */
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Import
{
    public interface IAutoMatchQueueHelper
    {
        void EnqueueMessageToAutoApprovalQueue(Guid companyFileId, string translatorAccountId);
    }
}
