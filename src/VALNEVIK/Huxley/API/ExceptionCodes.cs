/*
 * Codes carried by HuxleyLiveServicesException. They have no explicit values, so they number from
 * zero in order, and inserting one shifts every code after it.
 */
namespace VALNEVIK.Huxley.API
{
    public enum ExceptionCodes
    {
        Bankfeed_MissingTranslatorToken,
        Bankfeed_NotActivatedCompanyFile,
        Bankfeed_SampleFileNotSupported,
        Bankfeed_ResultIsNull,
        RetrievingFeedFailed,
        FeedGeneratorDataParsingFailed,
        DataProviderException,
        ConfigurationErrorForBankFeedsAutoMatcherQueueSettings,
        BankFeedAutoMatcherMessageNotEnqueued
    }
}
