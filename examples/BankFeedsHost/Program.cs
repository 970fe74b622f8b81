using System;
using System.IO;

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
            var settingsFile = args.Length > 0 ? args[0] : Path.Combine(folder, "settings.json");
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(folder, "company.json");
            var host = new ServiceHost(settingsFile, dataFile);

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Console.Out.WriteLine(host.Call(line));
                }
            }
        }
    }
}
