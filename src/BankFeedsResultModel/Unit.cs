/*
 * Single-value type used as the success payload of results that carry no data.
 */
namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel {
    
    public enum Unit
    {
        Unit = 0
    }
}
