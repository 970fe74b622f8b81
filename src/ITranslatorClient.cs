/*
 * Retrieves a feed for a token and cdfGUID, optionally narrowed by a last received balance id or a
 * starting balance date.
 */
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public interface ITranslatorClient
    {
        IBankFeedsDataObject RetrieveFeed(string token, Guid cdfGUID, long? lastRecvdBalanceId = null,
            DateTime? startFromBalanceDate = null);
    }
}
