using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities.AwsSqs
{
    /// <summary>
    /// The messages of a send that the queue took and those it refused.
    /// </summary>
    public class SqsBatchSendResult<T>
    {
        public List<T> SuccessfulMessages { get; } = new List<T>();

        public List<T> FailedMessages { get; } = new List<T>();
    }
}
