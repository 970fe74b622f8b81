// Stand-in for the translator, the bank-feed web service: it serves a feed file over HTTP on 127.0.0.1.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALNEVIK.Huxley.Stubs.Translator
{
    /// <summary>
    /// Answers GET ?cdfGUID=..&amp;lastRecvdBalanceId=..&amp;startFromBalanceDate=ddMMyyyy with the feed file, a feed in
    /// the translator's JSON, when cdfGUID is the feed's cdfGuid and the request carries a Bearer token. Only balances
    /// whose balanceId is greater than lastRecvdBalanceId and whose asOfDate is on or after startFromBalanceDate are
    /// served. The file is read on every request.
    /// </summary>
    public class TranslatorServer : IDisposable
    {
        private static readonly JsonSerializerSettings FeedSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        private readonly string _feedFile;
        private HttpListener _listener;

        public TranslatorServer(string feedFile)
        {
            _feedFile = feedFile;
        }

        public string BaseUrl { get; private set; }

        /// <summary>
        /// Starts listening on a free port and returns the base URL, e.g. http://127.0.0.1:41234/.
        /// </summary>
        public string Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            return BaseUrl;
        }

        public void Dispose()
        {
            _listener?.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    int status;
                    string body;
                    try
                    {
                        status = Answer(context.Request, out body);
                    }
                    catch (Exception ex)
                    {
                        status = 500;
                        body = ex.Message;
                    }

                    var bytes = Encoding.UTF8.GetBytes(body);
                    response.StatusCode = status;
                    response.ContentType = "application/json";
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        private int Answer(HttpListenerRequest request, out string body)
        {
            body = string.Empty;
            var authorization = request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith("Bearer ") || authorization.Substring(7).Trim().Length == 0)
            {
                return 401;
            }

            var feed = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(_feedFile), FeedSettings);
            if (!Guid.TryParse(request.QueryString["cdfGUID"], out var cdfGuid) || cdfGuid != Guid.Parse((string)feed["cdfGuid"]))
            {
                return 404;
            }

            var lastBalanceId = long.Parse(request.QueryString["lastRecvdBalanceId"] ?? "0", CultureInfo.InvariantCulture);
            var startDate = request.QueryString["startFromBalanceDate"] == null
                ? DateTime.MinValue
                : DateTime.ParseExact(request.QueryString["startFromBalanceDate"], "ddMMyyyy", CultureInfo.InvariantCulture);

            foreach (var balances in feed["accounts"].Select(account => (JArray)account["balances"]).Where(b => b != null))
            {
                foreach (var balance in balances.ToList())
                {
                    if ((long)balance["balanceId"] <= lastBalanceId
                        || DateTime.ParseExact((string)balance["asOfDate"], "d/M/yyyy", CultureInfo.InvariantCulture) < startDate)
                    {
                        balance.Remove();
                    }
                }
            }

            body = feed.ToString(Formatting.None);
            return 200;
        }
    }
}
