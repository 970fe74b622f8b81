/*
 * Starts a service host over a settings file and a company file, starts a translator server over a
 * feed file, and sets the application's bank feeds address to what the server's Start returns. It
 * then passes each input line to the host and prints each answer, until standard input ends.
 */
using System;
using System.IO;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Stubs.Translator;

namespace BankFeedsHost
{
    /// <summary>
    /// Reads one service call a line from standard input and prints each answer as one JSON line.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var folder = AppContext.BaseDirectory;
            // The paths are positional: one argument replaces only the settings file, two also the
            // company file, and three also the feed file. Any path not given defaults to a file
            // beside the executable.
            var settingsFile = args.Length > 0 ? args[0] : Path.Combine(folder, "settings.json");
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(folder, "company.json");
            var feedFile = args.Length > 2 ? args[2] : Path.Combine(folder, "feed.json");
            var host = new ServiceHost(settingsFile, dataFile);
            // The using declaration keeps the translator server alive for the whole read loop and
            // disposes it when Main returns.
            using var translator = new TranslatorServer(feedFile);
            ((HuxleyConfigurationSettings)host.Application.ConfigurationSettings).BankFeedsUrl = translator.Start();

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                // Blank and whitespace-only lines are skipped, so they print no answer line.
                if (line.Trim().Length > 0)
                {
                    Console.Out.WriteLine(host.Call(line));
                }
            }
        }
    }
}
