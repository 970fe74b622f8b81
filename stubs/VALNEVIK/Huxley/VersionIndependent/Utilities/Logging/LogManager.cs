// Stand-in for the host's log manager: every logger writes to standard error.
using System;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Logging
{
    public static class LogManager
    {
        public static ILogger GetCurrentClassLogger()
        {
            return new ConsoleLogger();
        }

        private class ConsoleLogger : ILogger
        {
            public void Information(string message) => Write("INFO", message);
            public void Information(string format, params object[] args) => Write("INFO", string.Format(format, args));
            public void InformationException(string message, Exception exception) => Write("INFO", message + " " + exception.Message);
            public void Error(string message) => Write("ERROR", message);
            public void ErrorException(string message, Exception exception) => Write("ERROR", message + " " + exception.Message);

            private static void Write(string level, string message) => Console.Error.WriteLine(level + " " + message);
        }
    }
}
