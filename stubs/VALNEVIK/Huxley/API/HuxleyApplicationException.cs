// Stand-in for the host's application exception.
using System;

namespace VALNEVIK.Huxley.API
{
    public class HuxleyApplicationException : Exception
    {
        public HuxleyApplicationException(string message) : base(message)
        {
        }
    }
}
