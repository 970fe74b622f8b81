using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    public interface IBankFeedRequestResult
    {
        TranslatorResult TranslatorResult { get; }
        bool MoreDataAvailable { get; set; }
        BankFeedEntitlementStatus EntitlementStatus { get; }
        bool BankAccountFieldPartiallyHeld { get; }

        /// <summary>
        /// The number of new transactions a linked account received, by account id.
        /// </summary>
        Dictionary<int, int> NewFeedInfo { get; set; }
    }
}
