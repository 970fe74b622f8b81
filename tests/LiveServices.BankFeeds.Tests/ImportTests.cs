/*
 * Tests the Import overloads of the bank feed import service. One takes CSV text for an account.
 * One takes an import object carrying a feed id, account details and transactions. One takes a
 * named statement file with a date format. Import objects create or update the feed account for
 * their feed id and skip transactions already held, answering with the number stored. Statement
 * files also store an import information row and put an auto-match request for the feed on an
 * Azure storage queue, which file tests make sure exists through AutoMatchQueue. The rest list
 * imports and their lines and check refusals.
 */
using System;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Import;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    public class ImportTests
    {
        internal const string Service = "VALNEVIK.Huxley.API.Services.BankFeeds.Import.IBankFeedImportService";

        [Fact]
        public void ACsvIsStoredAsTheEducationImportStoresIt()
        {
            var host = new TestHost();

            // The CSV overload is expected to store the row on a feed account for account 1.
            Assert.Null(host.Send(Service, "Import", 1, "Date,Amount,IsCredit,Description\n2026-11-02,110.00,False,Office Depot"));

            using (var context = host.Context())
            {
                var transaction = Assert.Single(context.Fetch<BankFeedTransactionEntity>());
                Assert.Equal(("Office Depot", 110.00m), (transaction.Description, transaction.Amount));
                Assert.Equal(1, context.Fetch<BankFeedAccountEntity>().Single().AccountId);
            }
        }

        [Fact]
        public void AnImportObjectCreatesItsFeedAccountThenUpdatesItAndSkipsTransactionsAlreadyHeld()
        {
            var host = new TestHost();

            // T1 appears twice among three transactions, so 2 are stored.
            Assert.Equal(2, (int)host.Send(Service, "Import", ImportObject("Everyday",
                Transaction("T1", "2026-11-02", 10, "Deposit"), Transaction("T2", "2026-11-03", 20, "Fee"), Transaction("T1", "2026-11-02", 10, "Deposit"))));
            // On the second import T1 is already held, so only T3 is stored (1), and the account
            // name is updated in place rather than adding an account.
            Assert.Equal(1, (int)host.Send(Service, "Import", ImportObject("Everyday Plus",
                Transaction("T1", "2026-11-02", 10, "Deposit"), Transaction("T3", "2026-11-04", 30, "Rent"))));

            using (var context = host.Context())
            {
                var feedAccount = Assert.Single(context.Fetch<BankFeedAccountEntity>());
                // TranslatorAccountId holds the feed id sent in the import object.
                Assert.Equal(("FEED-9", "Everyday Plus"), (feedAccount.TranslatorAccountId, feedAccount.BankAccountName));
                Assert.Equal(feedAccount.BankId, context.Fetch<BankEntity>().Single(bank => bank.Name == "Harbour Bank").Id);
                Assert.Equal(new[] { "T1", "T2", "T3" }, context.Fetch<BankFeedTransactionEntity>().Select(t => t.TranslatorTransactionId));
                // A successful import stamps BankFeedLastRequest on the company settings.
                Assert.NotEqual(default, context.Fetch<CompanySettings>().Single().BankFeedLastRequest);
            }

            var events = ((EventEmitter)host.CompanyFile.Container.Resolve<IEventEmitter>()).Events.Cast<IEvent<BankfeedEventPayload>>().ToList();
            // Each import emits one event whose uncoded delta equals the number stored.
            Assert.Equal(new[] { 2, 1 }, events.Select(e => e.Payload.TransactionStatistics.Sum(s => s.UncodedDelta)));
        }

        /// <summary>
        /// Against the held T1 (+10, Deposit): -10 Deposit is skipped (0) because the sign is
        /// ignored. A changed description or amount is imported (1). The new id T9 plays no part in
        /// the check.
        /// </summary>
        [Theory]
        [InlineData("T9", "2026-11-02", -10, "Deposit", 0)]
        [InlineData("T9", "2026-11-02", 10, "Refund", 1)]
        [InlineData("T9", "2026-11-02", 11, "Deposit", 1)]
        public void AnImportObjectSkipsATransactionWithAHeldDateAmountWithoutItsSignAndDescription(string id, string date, decimal amount, string description, int imported)
        {
            var host = new TestHost();
            host.Send(Service, "Import", ImportObject("Everyday", Transaction("T1", "2026-11-02", 10, "Deposit")));

            Assert.Equal(imported, (int)host.Send(Service, "Import", ImportObject("Everyday", Transaction(id, date, amount, description))));
        }

        [Fact]
        public void ABlankInstitutionNameIsRefused()
        {
            var host = new TestHost();

            // An institution name of a single space counts as missing.
            var error = host.Send(Service, "Import", new { FeedId = "FEED-10", Account = new { Name = "Everyday", InstitutionName = " ", Transactions = new object[0] } });

            Assert.Equal(typeof(HuxleyValidationException).FullName, (string)error["type"]);
            Assert.Equal(("MissingMandatoryValue", "InstitutionName"), ((string)error["validationResults"][0]["Code"], (string)error["validationResults"][0]["PropertyName"]));
            using (var context = host.Context())
            {
                Assert.Empty(context.Fetch<BankFeedAccountEntity>());
            }
        }

        [Fact]
        public void AStatementFileStoresItsNewLinesWithAnImportRowAndQueuesTheFeedForAutoMatch()
        {
            var queue = AutoMatchQueue();
            // Cleared before importing so the message read below comes from this import.
            queue.ClearAsync().GetAwaiter().GetResult();
            var host = new TestHost();

            // Account 3, a file name and the DayMonthYear date format; both lines are stored.
            Assert.Equal(2, (int)host.Send(Service, "Import", 3, "card.csv", Statement(Line("2026-11-05", 40, true, "Refund"), Line("2026-11-06", 12.5m, false, "Fuel")), "DayMonthYear"));

            using (var context = host.Context())
            {
                Assert.Equal(new[] { 40m, 12.5m }, context.Fetch<BankFeedTransactionEntity>().Select(t => t.Amount));
                Assert.Equal("card.csv", context.Fetch<BankFeedImportInformationEntity>().Single().FileName);
            }

            // Reads up to 32 messages, the most one storage queue request returns.
            var messages = queue.GetMessagesAsync(32).GetAwaiter().GetResult().Select(m => JsonConvert.DeserializeObject<AutoMatchRequest>(m.AsString));
            // Exactly one message must carry this import's feed id list.
            var message = Assert.Single(messages, m => m.FeedIds.SequenceEqual(new[] { "IMP3" }));
            Assert.Equal(host.CompanyFile.Licence.DataFileGuid, message.CompanyFileId);
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void FileLinesBeforeTheConversionDateOrTheLockDateAreDropped(bool lockPeriods, int imported)
        {
            // Called only to make sure the queue exists before the file import.
            AutoMatchQueue();
            var host = new TestHost();
            var preferences = ((CompanyFile)host.CompanyFile).Preferences;
            preferences.LockPeriods = lockPeriods;
            preferences.LockDate = new DateTime(2025, 9, 1);

            // LockPeriods off: Old falls before the conversion date and is dropped, leaving 2.
            // LockPeriods on: Locked is also before the lock date, leaving 1.
            Assert.Equal(imported, (int)host.Send(Service, "Import", 2, "f.csv",
                Statement(Line("2025-06-30", 1, false, "Old"), Line("2025-08-15", 2, false, "Locked"), Line("2025-09-15", 3, false, "Open")), "DayMonthYear"));

            using (var context = host.Context())
            {
                Assert.Equal(imported, context.Fetch<BankFeedTransactionEntity>().Count);
            }
        }

        [Theory]
        [InlineData("Sale", 0)]
        [InlineData("Sale refund", 1)]
        public void AFileLineAlreadyHeldIsNotImportedAgain(string description, int imported)
        {
            AutoMatchQueue();
            var host = new TestHost();
            // The first file holds a -40 debit described Sale.
            host.Send(Service, "Import", 2, "a.csv", Statement(Line("2026-11-05", -40, false, "Sale")), "DayMonthYear");

            // The same date, amount, flag and description is held, giving 0; the description Sale
            // refund makes it new, giving 1.
            Assert.Equal(imported, (int)host.Send(Service, "Import", 2, "b.csv", Statement(Line("2026-11-05", -40, false, description)), "DayMonthYear"));

            using (var context = host.Context())
            {
                // An import information row is added only when a line is stored, so the count is 1
                // plus the new lines.
                Assert.Equal(1 + imported, context.Fetch<BankFeedImportInformationEntity>().Count);
            }
        }

        [Fact]
        public void AnEmptyFileReturnsZeroAndStoresNothing()
        {
            var host = new TestHost();

            // An empty statement answers 0 and must not even create a feed account.
            Assert.Equal(0, (int)host.Send(Service, "Import", 2, "empty.csv", Statement(), "DayMonthYear"));

            using (var context = host.Context())
            {
                Assert.Empty(context.Fetch<BankFeedAccountEntity>());
            }
        }

        [Fact]
        public void TheAccountsImportsAndAnImportsLinesAreListed()
        {
            AutoMatchQueue();
            var host = new TestHost();
            // A file for account 3 gives account 2's listing something to exclude.
            host.Send(Service, "Import", 3, "card.csv", Statement(Line("2026-11-01", 5, false, "Card")), "DayMonthYear");
            host.Send(Service, "Import", 2, "nov.csv", Statement(Line("2026-11-07", 9, false, "Fee"), Line("2026-11-05", 40, true, "Sale")), "DayMonthYear");

            var information = Assert.Single(host.Send(Service, "GetBankFeedImportInformation", 2));
            // The first and last dates span the file's lines even though they are written out of
            // date order.
            Assert.Equal(("nov.csv", new DateTime(2026, 11, 5), new DateTime(2026, 11, 7)),
                ((string)information["FileName"], (DateTime)information["FirstTransactionDate"], (DateTime)information["LastTransactionDate"]));

            var lines = host.Send(Service, "GetBankFeedImportTransactions", (int)information["BankFeedEventId"]);
            // Lines are expected in the order they were written in the file.
            Assert.Equal(new[] { "Fee", "Sale" }, lines.Select(line => (string)line["Description"]));
            Assert.All(lines, line => Assert.Equal(2, (int)line["AccountId"]));
        }

        /// <summary>
        /// Account 10 is refused with HuxleyApplicationException and account 99 with
        /// ArgumentException.
        /// </summary>
        [Theory]
        [InlineData(10, typeof(HuxleyApplicationException))]
        [InlineData(99, typeof(ArgumentException))]
        public void ImportInformationIsRefusedForAnAccountThatIsNotABankOrCreditCardAccount(int accountId, Type refusal)
        {
            var host = new TestHost();

            Assert.Equal(refusal.FullName, (string)host.Send(Service, "GetBankFeedImportInformation", accountId)["type"]);
        }

        private static object ImportObject(string name, params object[] transactions)
        {
            // The feed id is fixed, so successive imports reach the same feed account and only the
            // account name varies.
            return new
            {
                FeedId = "FEED-9",
                Account = new { Name = name, Number = "111", Type = "bank account", BSB = "062-111", Currency = "AUD", Country = "AU", InstitutionName = "Harbour Bank", Transactions = transactions }
            };
        }

        private static object Transaction(string id, string date, decimal amount, string description)
        {
            // Every transaction is a credit with the same code; only id, date, amount and
            // description vary.
            return new { TransactionId = id, TransactionCode = 50, Date = date, Amount = amount, IsCredit = true, Description = description };
        }

        internal static object Statement(params object[] lines)
        {
            return new { BankStatementLines = lines };
        }

        internal static object Line(string date, decimal amount, bool isCredit, string description)
        {
            return new { Date = date, Amount = amount, IsCredit = isCredit, Description = description };
        }

        /// <summary>
        /// The auto-match queue named in the host's settings, on azurite; a file import fails when it does not exist.
        /// </summary>
        internal static CloudQueue AutoMatchQueue()
        {
            // A separate host is built only to read the queue connection string and name from its
            // settings.
            var settings = new TestHost().Application.ConfigurationSettings;
            var queue = CloudStorageAccount.Parse(settings.BankFeedsAutoMatchQueueConnectionString).CreateCloudQueueClient().GetQueueReference(settings.BankFeedsAutoMatchQueueName);
            queue.CreateIfNotExistsAsync().GetAwaiter().GetResult();
            return queue;
        }
    }
}
