/*
 * Fetches a bank feed over HTTP and turns the JSON reply into a BankFeedsDataObject. RetrieveFeed
 * times the whole call and delegates to RetrieveFeedRawData, which reads URL, source parameter and
 * timeout from the application's configuration, builds the query with GetQueryString, adds a
 * bearer token header and calls HttpClientWrapper.Get. An empty reply yields null; otherwise
 * ParseJson deserializes it. Transport and parsing failures are logged and rethrown as
 * HuxleyLiveServicesException with different codes, and the cloud flag fixed at construction
 * decides whether the default proxy is used.
 */
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Collections.Specialized;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Context;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    /// <summary>
    /// Default implementation to retrieve and parse feed from Translator.
    /// </summary>
    public class TranslatorClient : ITranslatorClient
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IApplication _application;
        /// <summary>
        /// When true, requests are sent with no proxy instead of WebRequest.DefaultWebProxy.
        /// </summary>
        private readonly bool _isOnCloud;

        /// <summary>
        /// <see cref="TranslatorClient"/> with default connection settings.
        /// </summary>
        public TranslatorClient(IApplication application) : this(application, ApplicationContext.IsCloudServer)
        {
        }

        /// <summary>
        /// Internal constructor for unit tests
        /// </summary>
        internal TranslatorClient(IApplication application, bool isOnCloud)
        {
            _application = application;
            _isOnCloud = isOnCloud;
        }

        /// <summary>
        /// Retrieve Bank Feed response from feed generator (translator)
        /// </summary>
        /// <param name="token">AccessToken</param>
        /// <param name="cdfGUID">cdfGUID</param>
        /// <param name="lastRecvdBalanceId">The Id of LastTransactionId which has not been downloaded earlier. Used to filter previously downloaded transactions.</param>
        /// <param name="startFromBalanceDate">Balance Date from which from transactions to be downloaded</param>
        /// <returns>BankFeedsDataObject contains bank feed data</returns>
        public BankFeedsResultModel.IBankFeedsDataObject RetrieveFeed(string token, Guid cdfGUID, long? lastRecvdBalanceId,
            DateTime? startFromBalanceDate = null)
        {
            string rawData;
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // A null id is sent as 0, so the lastRecvdBalanceId parameter always appears in
                // the query.
                rawData = RetrieveFeedRawData(token, cdfGUID, lastRecvdBalanceId ?? 0, startFromBalanceDate);
            }
            finally
            {
                // Runs even when retrieval throws, so the elapsed time is logged for failed calls
                // too.
                stopwatch.Stop();
                Logger.Information("Time elapsed (Milliseconds) for retrieving bankfeeds: {0}", stopwatch.ElapsedMilliseconds);
            }

            // A null or empty reply means no feed and returns null here, because ParseJson throws
            // on empty input.
            if (string.IsNullOrEmpty(rawData))
            {
                return null;
            }

            return ParseJson(rawData);
        }

        internal string RetrieveFeedRawData(string token, Guid cdfGUID, long lastRecvdBalanceId, DateTime? startFromBalanceDate = null)
        {
            // An empty token is rejected with the same exception type as a null one.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            var bankFeedsUrl = _application.ConfigurationSettings.BankFeedsUrl;
            var bankFeedsUrlSourceParameter = _application.ConfigurationSettings.BankFeedsUrlSourceParameter;
            // A zero or negative configured timeout falls back to 60.
            var timeOutDuration = _application.ConfigurationSettings.BankFeedsRequestTimeout > 0
                ? _application.ConfigurationSettings.BankFeedsRequestTimeout : 60;

            if (string.IsNullOrEmpty(bankFeedsUrl))
            {
                Logger.Error("Translator Uri is not found in the configuration");
                throw new InvalidDataException("The configuration setting 'BankFeedsUrl' is missing.");
            }

            // The query string starts with "?", so the configured URL must not already carry one;
            // for example id 0, no start date and source "x" append
            // "?cdfGUID=<guid>&lastRecvdBalanceId=0&from=x".
            string uri = bankFeedsUrl + GetQueryString(cdfGUID, lastRecvdBalanceId, startFromBalanceDate, bankFeedsUrlSourceParameter);
            NameValueCollection headers = PrepareHeaders(token);

            // Don't need to take into account, whether 'Internet Explorer -> Connections -> LAN Settings' has change for automatic proxy configure settings or not.
            IWebProxy proxy = _isOnCloud ? null : WebRequest.DefaultWebProxy;

            var webRequestStopwatch = new Stopwatch();
            try
            {
                // The version is formatted to four components and followed by the OS version in
                // brackets.
                string userAgent = string.Format("AccountRight {0} ({1})", _application.Version.ToString(4), Environment.OSVersion);

                webRequestStopwatch.Start();
                string response = HttpClientWrapper.Get(uri, timeOutDuration, userAgent, headers, proxy);
                webRequestStopwatch.Stop();
                return response;
            }
            catch (Exception ex)
            {
                // Stopped here as well as in the try, so the logged time covers only the failed
                // request.
                webRequestStopwatch.Stop();

                Logger.ErrorException(
                    $"Failed to retrieve data from {uri}. Time taken for retrieve bank feeds request: {webRequestStopwatch.ElapsedMilliseconds}",
                    ex);

                // Any failure, including timeouts, is rethrown under the retrieval-failed code
                // with the original as inner exception.
                throw new HuxleyLiveServicesException(ExceptionCodes.RetrievingFeedFailed, ex);
            }
            finally
            {
                Logger.Information($"Time taken to receive bank feeds: {webRequestStopwatch.ElapsedMilliseconds}");
            }
        }

        internal string GetQueryString(Guid cdfGUID, long? lastRecvdBalanceId, DateTime? startFromBalanceDate, string bankFeedsSource)
        {
            StringBuilder sb = new StringBuilder();
            // The default Guid format holds only hex digits and hyphens, so it needs no URL
            // encoding.
            sb.Append("?cdfGUID=").Append(cdfGUID.ToString());
            if (lastRecvdBalanceId != null)
            {
                // Invariant culture keeps the number free of culture-specific characters.
                sb.Append("&lastRecvdBalanceId=").Append(HttpUtility.UrlEncode(lastRecvdBalanceId.Value.ToString(CultureInfo.InvariantCulture)));
            }

            if (startFromBalanceDate != null)
            {
                // Written as two-digit day, two-digit month and four-digit year with no
                // separators; any time part is dropped.
                sb.Append("&startFromBalanceDate=").Append(string.Format("{0:ddMMyyyy}", startFromBalanceDate.Value));
            }

            // A blank or whitespace-only source leaves the from parameter out entirely.
            if (!string.IsNullOrWhiteSpace(bankFeedsSource))
            {
                sb.Append("&from=").Append(HttpUtility.UrlEncode(bankFeedsSource));
            }

            return sb.ToString();
        }

        private NameValueCollection PrepareHeaders(string token)
        {
            return new NameValueCollection
            {
               { "Authorization", $"Bearer {token}" }
            };
        }

        /// <summary>
        /// Static so it can be called without configuration or a network request.
        /// </summary>
        internal static BankFeedsResultModel.BankFeedsDataObject ParseJson(string feedData)
        {
            if (string.IsNullOrEmpty(feedData))
            {
                throw new ArgumentNullException("feedData");
            }

            DataContractJsonSerializer ser =
                new DataContractJsonSerializer(typeof(BankFeedsResultModel.BankFeedsDataObject));
            try
            {
                // UTF-8, which the serializer reads, keeps accented names in the feed.
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(feedData)))
                {
                    // UTF-8 bytes match what DataContractJsonSerializer expects, so non-ASCII
                    // characters in the feed survive.
                    return (BankFeedsResultModel.BankFeedsDataObject)ser.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Invalid data from translator", ex);
                // A separate code from the retrieval failure lets callers tell bad data apart from
                // a failed request.
                throw new HuxleyLiveServicesException(ExceptionCodes.FeedGeneratorDataParsingFailed, ex);
            }
        }
    }
}
