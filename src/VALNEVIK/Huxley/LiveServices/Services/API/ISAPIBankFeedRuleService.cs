/*
 * Exposes the bank feed rule service contract here, adding no members.
 */
using VALNEVIK.Huxley.API.Services.BankFeeds;

namespace VALNEVIK.Huxley.LiveServices.Services.API
{
    public interface ISAPIBankFeedRuleService : IBankFeedRuleService
    {
    }
}
