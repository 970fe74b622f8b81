/*
 * An exception that always carries an ExceptionCodes value, which the service host reports as the
 * error's code.
 */
using System;
using System.Linq;

namespace VALNEVIK.Huxley.API
{
    public class HuxleyLiveServicesException : Exception
    {
        public HuxleyLiveServicesException(ExceptionCodes code) : base(code.ToString())
        {
            Code = code;
        }

        public HuxleyLiveServicesException(ExceptionCodes code, Exception innerException) : base(code.ToString(), innerException)
        {
            Code = code;
        }

        /// <summary>
        /// The message is the given text followed by the extra strings, joined by spaces: with
        /// "Failed" and the args "a" and "b", it reads "Failed a b".
        /// </summary>
        public HuxleyLiveServicesException(ExceptionCodes code, string message, params string[] args) : base(string.Join(" ", new[] { message }.Concat(args)))
        {
            Code = code;
        }

        public ExceptionCodes Code { get; }
    }
}
