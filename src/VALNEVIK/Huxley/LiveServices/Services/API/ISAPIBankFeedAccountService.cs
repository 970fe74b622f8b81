/*
 * Extends the bank feed account service with obtaining a new account entity and looking up
 * accounts by an array of provider account ids.
 */
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.LiveServices.Services.API
{
    public interface ISAPIBankFeedAccountService : IBankFeedAccountService, IService, IServiceBase
    {
        ISAPIBankFeedAccount GetNewBankFeedAccount();

        IEnumerable<ISAPIBankFeedAccount> GetBankFeedAccountsByTranslatorAccountId(string[] translatorIds);
    }
}
