/*
 * Exercises bank feed retrieval against a local TranslatorServer, which serves a JSON feed file at
 * the URL written into the host's configuration. Tests call RetrieveFeed on the concrete
 * BankFeedsService. They then read the stored banks, accounts, balance events and transactions,
 * the company settings row and the emitted events. The Feed, Account, Balance and Tx helpers build
 * small feed documents, so a test can rewrite the file between retrievals and see what a second
 * call adds.
 */
using System;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds;
using VALNEVIK.Huxley.Stubs.Translator;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    public class RetrieveTests
    {
        private const string Service = "IBankFeedsService";

        [Fact]
        public void RetrieveFeedStoresTheFeedOnceAndAsksAgainFromTheSavedBalanceId()
        {
            var host = new TestHost();
            // The server reads feed.json from the test output folder and keeps serving it until
            // disposed at the end of the test.
            using var translator = Translate(host, Path.Combine(AppContext.BaseDirectory, "feed.json"));

            var result = Retrieve(host);
            // The second call receives the same feed; the counts below show that nothing is stored
            // twice.
            var again = Retrieve(host);

            Assert.Equal(TranslatorResult.Success, result.TranslatorResult);
            Assert.Empty(result.NewFeedInfo);
            Assert.Equal(BankFeedEntitlementStatus.Entitled, again.EntitlementStatus);
            using (var context = host.Context())
            {
                Assert.Equal(new[] { "HBK", "CCS" }, context.Fetch<BankEntity>().Select(b => b.Code));
                var accounts = context.Fetch<BankFeedAccountEntity>();
                Assert.Equal(new[] { "HBK-062000-12345678", "CCS-083001-4000123412341234" }, accounts.Select(a => a.TranslatorAccountId));
                Assert.All(accounts, a => Assert.Null(a.AccountId));
                var events = context.Fetch<BankFeedEventEntity>();
                // Events are stored in feed order, not sorted by balance id.
                Assert.Equal(new long?[] { 101, 103, 102 }, events.Select(e => e.TranslatorBalanceId));
                Assert.Equal(4877.50m, events[0].ClosingBalanceAmount);
                var transactions = context.Fetch<BankFeedTransactionEntity>();
                Assert.Equal(new[] { 110.00m, 12.50m, 2500.00m, 89.90m }, transactions.Select(t => t.Amount));
                Assert.Equal(new[] { false, false, true, false }, transactions.Select(t => t.IsCredit));
                Assert.Equal("BLUE GUM CAFÉ", transactions[2].OtherParty);
                Assert.Equal(events[2].Id, transactions[3].BankFeedEventId);
            }

            var settings = host.CompanyFile.Connection.Database.Rows<CompanySettings>().Single();
            // The settings keep the highest balance id, 103, not the last one stored, 102.
            Assert.Equal(103, settings.BankFeedLastBalanceId);
            Assert.Equal("TR-20261101", settings.BankFeedTranslatorId);
            Assert.NotEqual(default, settings.BankFeedLastRequest);
            // Only one event is emitted across both calls, so the second retrieval, which added
            // nothing, emitted none. Its one statistics entry counts the four new, still uncoded
            // transactions for the feed's month.
            var emitted = (IEvent<BankfeedEventPayload>)Assert.Single(((EventEmitter)host.CompanyFile.Container.Resolve<IEventEmitter>()).Events);
            var statistics = Assert.Single(emitted.Payload.TransactionStatistics);
            Assert.Equal((2026, 11, 4), (statistics.Year, statistics.Month, statistics.UncodedDelta));
        }

        /// <summary>
        /// An empty token fails with the missing token code rather than the activation code, so the
        /// token is checked first; in both cases no account is stored.
        /// </summary>
        [Theory]
        [InlineData("token", "Bankfeed_NotActivatedCompanyFile")]
        [InlineData("", "Bankfeed_MissingTranslatorToken")]
        public void RetrieveOnlineTransactionsIsRefusedOnTheHost(string token, string code)
        {
            var host = new TestHost();
            using var translator = Translate(host, Path.Combine(AppContext.BaseDirectory, "feed.json"));

            var error = host.Send(Service, "RetrieveOnlineTransactions", token);

            Assert.Equal(typeof(HuxleyLiveServicesException).FullName, (string)error["type"]);
            Assert.Equal(code, (string)error["code"]);
            using (var context = host.Context())
            {
                Assert.Empty(context.Fetch<BankFeedAccountEntity>());
            }
        }

        /// <summary>
        /// Null parameters are left out of the query. A date is written as day, month and year with
        /// no separators, and the source is URL-encoded with + for spaces.
        /// </summary>
        [Theory]
        [InlineData(null, null, null, "")]
        [InlineData(1234567L, "2024-03-05", "huxley desk", "&lastRecvdBalanceId=1234567&startFromBalanceDate=05032024&from=huxley+desk")]
        public void TheQueryStringCarriesOnlyTheGivenParameters(long? balanceId, string date, string source, string rest)
        {
            var guid = Guid.NewGuid();
            var client = new TranslatorClient(null, false);

            var query = client.GetQueryString(guid, balanceId, date == null ? null : DateTime.Parse(date), source);

            Assert.Equal("?cdfGUID=" + guid + rest, query);
        }

        [Fact]
        public void AFeedThatIsNoJsonFailsToParse()
        {
            // An HTML error page is not JSON and must fail with the parsing code.
            var error = Assert.Throws<HuxleyLiveServicesException>(() => TranslatorClient.ParseJson("<html>Bad gateway</html>"));

            Assert.Equal(ExceptionCodes.FeedGeneratorDataParsingFailed, error.Code);
        }

        [Fact]
        public void NewTransactionsAreStoredInUnitsWithTheirSignOnceEachAndTheHighestBalanceIdIsKept()
        {
            var host = new TestHost();
            var feedFile = Path.GetTempFileName();
            using var translator = Translate(host, feedFile);

            // Amounts are in cents and the sign gives the side: -1250 is a 12.50 debit, 1 is a
            // 0.01 credit and 30000 is a 300.00 credit. The second d in the same balance is
            // dropped, and account B's empty balance still stores an event.
            File.WriteAllText(feedFile, Feed("0", Account("A", Balance(7, Tx("h", -1250), Tx("d", 1), Tx("d", 1))) + "," + Account("B", Balance(5))));
            Retrieve(host);
            // The second feed repeats balance 5 with a new transaction x and adds H, yet neither
            // is stored: balance 5 is already known, and H is taken as a repeat of h. Only balance
            // 9 and transaction n are new.
            File.WriteAllText(feedFile, Feed("0", Account("A", Balance(5, Tx("x", 9)), Balance(9, Tx("H", 7), Tx("n", 30000)))));
            Retrieve(host);

            using (var context = host.Context())
            {
                var transactions = context.Fetch<BankFeedTransactionEntity>();
                Assert.Equal(new[] { "h", "d", "n" }, transactions.Select(t => t.TranslatorTransactionId));
                Assert.Equal(new[] { 12.50m, 0.01m, 300.00m }, transactions.Select(t => t.Amount));
                Assert.Equal(new[] { false, true, true }, transactions.Select(t => t.IsCredit));
                Assert.Equal(new long?[] { 7, 5, 9 }, context.Fetch<BankFeedEventEntity>().Select(e => e.TranslatorBalanceId));
            }

            // After the first feed the kept id was 7, even though balance 5 came last; now it is
            // 9.
            Assert.Equal(9, host.CompanyFile.Connection.Database.Rows<CompanySettings>().Single().BankFeedLastBalanceId);
            File.Delete(feedFile);
        }

        [Fact]
        public void AFeedWithAnErrorCodeStoresNothingAndAsksForNoMore()
        {
            var host = new TestHost();
            var feedFile = Path.GetTempFileName();
            // Error code 1 makes the feed invalid, even though the feed claims more data and holds
            // a transaction.
            File.WriteAllText(feedFile, Feed("1", Account("A", Balance(7, Tx("h", -1250)))));
            using var translator = Translate(host, feedFile);

            var result = Retrieve(host);

            Assert.Equal(TranslatorResult.InvalidRequest, result.TranslatorResult);
            // MoreDataAvailable is false despite the feed's true value.
            Assert.False(result.MoreDataAvailable);
            using (var context = host.Context())
            {
                Assert.Empty(context.Fetch<BankEntity>());
                Assert.Empty(context.Fetch<BankFeedAccountEntity>());
            }

            // No balance id is saved and no event is emitted.
            Assert.Null(host.CompanyFile.Connection.Database.Rows<CompanySettings>().Single().BankFeedLastBalanceId);
            Assert.Empty(((EventEmitter)host.CompanyFile.Container.Resolve<IEventEmitter>()).Events);
            File.Delete(feedFile);
        }

        [Fact]
        public void AnUnreachableTranslatorFailsTheRetrieval()
        {
            var host = new TestHost();
            // The server only provides a URL and is disposed at once, so the request reaches
            // nothing.
            var translator = Translate(host, Path.Combine(AppContext.BaseDirectory, "feed.json"));
            translator.Dispose();

            var error = Assert.Throws<HuxleyLiveServicesException>(() => Retrieve(host));

            Assert.Equal(ExceptionCodes.RetrievingFeedFailed, error.Code);
        }

        /// <summary>
        /// Points the host's BankFeedsUrl at the address Start returns; the caller must dispose the
        /// server.
        /// </summary>
        internal static TranslatorServer Translate(TestHost host, string feedFile)
        {
            var translator = new TranslatorServer(feedFile);
            ((HuxleyConfigurationSettings)host.Application.ConfigurationSettings).BankFeedsUrl = translator.Start();
            return translator;
        }

        /// <summary>
        /// Casts to the concrete service to reach RetrieveFeed, passing a fixed token and the
        /// licence's data file guid.
        /// </summary>
        internal static IBankFeedRequestResult Retrieve(TestHost host)
        {
            var service = (BankFeedsService)host.Application.CreateService<IBankFeedsService>(host.CompanyFile);
            return service.RetrieveFeed("token", host.CompanyFile.Licence.DataFileGuid.Value);
        }

        /// <summary>
        /// The first argument is the feedError code, and tests use "0" for a normal feed. Every
        /// feed built here claims Entitled and more data available.
        /// </summary>
        internal static string Feed(string code, string accounts) =>
            "{\"cdfGuid\":\"6f1d2c3b-8a4e-4c1f-9b2d-3e5f7a9c1d20\",\"translatorId\":\"T1\",\"feedError\":{\"code\":\"" + code
            + "\"},\"entitlementStatus\":\"Entitled\",\"moreDataAvailable\":true,\"accounts\":[" + accounts + "]}";

        internal static string Account(string id, params string[] balances) =>
            "{\"acctRegNumber\":\"" + id + "\",\"bankCode\":\"B" + id + "\",\"balances\":[" + string.Join(",", balances) + "]}";

        internal static string Balance(long id, params string[] transactions) =>
            "{\"balanceId\":" + id + ",\"asOfDate\":\"2/11/2026\",\"transactions\":[" + string.Join(",", transactions) + "]}";

        /// <summary>
        /// The amount is a signed count of cents, which the service stores as an unsigned unit
        /// amount plus a side.
        /// </summary>
        private static string Tx(string id, long cents) =>
            "{\"fitId\":\"" + id + "\",\"valueDate\":\"2/11/2026\",\"amount\":" + cents + ",\"tranCode\":\"1\"}";
    }
}
