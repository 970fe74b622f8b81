// Stand-in for the host's exception for data that is not found.
using System;

namespace VALNEVIK.Huxley.API
{
    public class HuxleyDataNotFoundException : Exception
    {
        public HuxleyDataNotFoundException(string message) : base(message)
        {
        }
    }
}
