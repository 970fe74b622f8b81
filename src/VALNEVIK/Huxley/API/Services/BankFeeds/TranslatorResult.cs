namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    /// <summary>
    /// The translator's result codes.
    /// </summary>
    public enum TranslatorResult
    {
        Success = 0,
        InvalidRequest = 1,
        ServiceError = 2
    }
}
