/*
 * Chains BusinessResult steps. A failure skips the function and is rewrapped with the same error
 * under the output type, while a success is passed whole to the function and its result is
 * returned as is.
 */
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    public static class TryExtensions
    {
        public static BusinessResult<TOutput> Try<TSuccess, TOutput>(this BusinessResult<TSuccess> br, Func<BusinessResult<TSuccess>, BusinessResult<TOutput>> func)
        {
            if (!br.IsSuccess) return BusinessResult.Failure<TOutput>(br.Error);
            return func.Invoke(br);
        }
    }
}
