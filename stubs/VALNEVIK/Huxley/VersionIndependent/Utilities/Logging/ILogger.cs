// Stand-in for the host's logger.
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    public interface ILogger
    {
        void Information(string message);
        void Information(string format, params object[] args);
        void InformationException(string message, Exception exception);
        void Error(string message);
        void ErrorException(string message, Exception exception);
    }
}
