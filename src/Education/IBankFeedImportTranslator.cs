/*
 * Converts an imported account and its imported transactions into bank, bank feed account and bank
 * feed event entities, with each step taking the output of the step before.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Education
{
    public interface IBankFeedImportTranslator
    {
        ISAPIBank ToBank(IAccount account);
        ISAPIBankFeedAccount ToBankFeedAccount(ISAPIBank bank, IAccount account);
        ISAPIBankFeedEvent ToBankFeedEvent(ISAPIBankFeedAccount bankAccount,
            IEnumerable<IBankFeedImportTransaction> transactions);
    }
}
