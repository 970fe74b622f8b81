/*
 * Exposes the bank feeds service contract here, adding no members.
 */
using VALNEVIK.Huxley.API.Services.BankFeeds;

namespace VALNEVIK.Huxley.Services.API.EntityServices
{
    public interface ISAPIBankFeedsService : IBankFeedsService
    {
    }
}
