/*
 * Exercises the bank feed account service end to end through a TestHost, whose requests and
 * answers travel as JSON tokens read by property name and cast. Feed accounts are made by an
 * education import, a translated feed retrieval or a statement file import, then linked to ledger
 * accounts by sending the stored account back through AssociateBankFeedWithAccount. The tests
 * check the service's queries, linking, merging, deleting and refusals against its answers and
 * against the entities stored in the host's context.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    public class AccountTests
    {
        private const string Service = "IBankFeedAccountService";
        /// <summary>
        /// The education import is addressed by its full interface name; it is used here to create
        /// a feed account with a known translator id.
        /// </summary>
        private const string EducationImport = "VALNEVIK.Huxley.API.Services.BankFeeds.Education.IBankFeedImportService";

        [Fact]
        public void TheQueriesAnswerFromTheStoredFeedAccounts()
        {
            var host = new TestHost();
            // With no feed account stored yet, the setup check answers false.
            Assert.False((bool)host.Send(Service, "IsBankFeedsSetup"));
            // Importing one CSV line for account 1 creates feed account 1, with translator id
            // EDU20000058 and linked to account 1, which the queries below find by each kind of
            // id.
            host.Send(EducationImport, "Import", 1, "Date,Amount,IsCredit,Description\n2026-11-02,110.00,False,Office Depot");

            Assert.Equal("EDU20000058", (string)host.Send(Service, "GetBankFeedAccounts").Single()["TranslatorAccountId"]);
            Assert.Equal(1, (int)host.Send(Service, "GetBankFeedAccountsByAccountIds", new[] { 1 }).Single()["Id"]);
            // Account 2 has no feed account, so the lookup gives an empty list rather than an
            // error.
            Assert.Empty(host.Send(Service, "GetBankFeedAccountsByAccountIds", new[] { 2 }));
            // The string array is wrapped because a string[] converts to object[] and would be
            // taken as the params array itself, one argument per id; an int[] does not convert, so
            // the calls above pass it as a single argument.
            Assert.Equal(1, (int)host.Send(Service, "GetBankFeedAccountsByTranslatorAccountIds", new object[] { new[] { "EDU20000058" } }).Single()["AccountId"]);
            Assert.Equal("EDU20000058", (string)host.Send(Service, "GetBankFeedAccountsByBankFeedAccountIds", new[] { 1 }).Single()["TranslatorAccountId"]);
            Assert.True((bool)host.Send(Service, "HasBankFeedAccount", 1));
            Assert.False((bool)host.Send(Service, "HasBankFeedAccount", 2));
            Assert.True((bool)host.Send(Service, "IsBankFeedsSetup"));
            Assert.False((bool)host.Send(Service, "HasUnassociatedAccountWithBankTransaction"));
            // An import stores no balances, so the closing balance comes back as a tuple with a
            // null date.
            Assert.Null((DateTime?)host.Send(Service, "GetLatestClosingBalance", 1)["Item1"]);

            // Setting AccountId to null and sending the account back unlinks it, so the imported
            // transaction now sits on an unassociated feed account and both checks flip.
            var unlinked = host.Send(Service, "GetBankFeedAccounts").Single();
            unlinked["AccountId"] = null;
            host.Send(Service, "AssociateBankFeedWithAccount", new JArray(unlinked));
            Assert.True((bool)host.Send(Service, "HasUnassociatedAccountWithBankTransaction"));
            Assert.False((bool)host.Send(Service, "IsBankFeedsSetup"));
        }

        /// <summary>
        /// The feed's first account has balances 101 (2 Nov, closing 4877.50) and 103 (4 Nov, closing 7377.50).
        /// </summary>
        [Theory]
        [InlineData(1, 7377.50)]
        [InlineData(3, -7377.50)]
        public void TheLatestClosingBalanceIsTheLastDatedOneADayEarlierAndNegatedForACreditCard(int accountId, double expected)
        {
            var host = new TestHost();
            // Retrieve runs while the translation set up from feed.json is in effect, storing the
            // feed's accounts and balances.
            using (RetrieveTests.Translate(host, Path.Combine(AppContext.BaseDirectory, "feed.json")))
            {
                RetrieveTests.Retrieve(host);
            }

            // Linking feed account 1 to the account under test decides whether the balance is read
            // plainly or negated.
            Link(host, 1, accountId);

            var balance = host.Send(Service, "GetLatestClosingBalance", accountId);

            // Worked case: the last balance is 103, dated 4 Nov with closing 7377.50, so the
            // answer is dated 3 Nov, with 7377.50 for account 1 and -7377.50 for account 3. The
            // expected value arrives as a double because attribute arguments cannot be decimals.
            Assert.Equal(new DateTime(2026, 11, 3), (DateTime)balance["Item1"]);
            Assert.Equal((decimal)expected, (decimal)balance["Item2"]);
        }

        [Fact]
        public void AFeedAccountIsCreatedFoundLinkedAndRelinked()
        {
            var host = new TestHost();
            var details = new { FeedId = "FEED-1", Name = "Savings", Number = "87654321", InstitutionName = "Harbour Bank", IsLinkedAccountAutoCreated = true };

            // Creates feed account FEED-1 and a bank named after its institution.
            var created = host.Send(Service, "GetExistingOrCreateNewBankFeedAccount", details);
            // A second call with the same FeedId returns the stored account even though the
            // institution differs, and the bank of the first call is the one kept.
            Assert.Equal((int)created["Id"], (int)host.Send(Service, "GetExistingOrCreateNewBankFeedAccount", new { FeedId = "FEED-1", InstitutionName = "Other" })["Id"]);
            using (var context = host.Context())
            {
                Assert.Equal((int)created["BankId"], context.Fetch<BankEntity>().Single(bank => bank.Name == "Harbour Bank").Id);
            }

            // A feed account with no linked ledger account does not count as set up.
            Assert.False((bool)host.Send(Service, "IsBankFeedsSetup"));

            created["AccountId"] = 2;
            // Linking a feed account that had no ledger account answers with no account ids.
            Assert.Empty(host.Send(Service, "AssociateBankFeedWithAccount", new JArray(created)));
            Assert.True((bool)host.Send(Service, "IsBankFeedsSetup"));

            var linked = host.Send(Service, "GetBankFeedAccounts").Single();
            linked["AccountId"] = 3;
            // Relinking to account 3 answers with 2, the account it was linked to before, and the
            // stored account loses its auto-created flag.
            Assert.Equal(new[] { 2 }, host.Send(Service, "AssociateBankFeedWithAccount", new JArray(linked)).Select(id => (int)id));
            var relinked = host.Send(Service, "GetBankFeedAccounts").Single();
            Assert.Equal(3, (int)relinked["AccountId"]);
            Assert.False((bool)relinked["IsLinkedAccountAutoCreated"]);
        }

        [Fact]
        public void MergingMovesTheImportFeedAccountsEventsAndLinkToTheOtherAndDeletesIt()
        {
            var host = new TestHost();
            // The statement import below adds a second feed account, id 2, for ledger account 1,
            // together with one event.
            var fromFeed = (int)host.Send(Service, "GetExistingOrCreateNewBankFeedAccount", new { FeedId = "FEED-1", InstitutionName = "Harbour Bank" })["Id"];
            ImportFile(host, 1);

            // The import feed account comes first and the account kept second; a null answer means
            // no refusal.
            Assert.Null(host.Send(Service, "MergeBankFeedAccounts", 2, fromFeed));

            var merged = host.Send(Service, "GetBankFeedAccounts").Single();
            // Only the kept account remains, now linked to account 1, and the imported event has
            // moved to it.
            Assert.Equal(fromFeed, (int)merged["Id"]);
            Assert.Equal(1, (int)merged["AccountId"]);
            using (var context = host.Context())
            {
                Assert.Equal(fromFeed, context.Fetch<BankFeedEventEntity>().Single().BankFeedAccountId);
            }
        }

        [Fact]
        public void AFeedAccountWithoutTransactionsIsDeletedWithItsEventsWhileOnlyAnAllAccountsRuleExists()
        {
            var host = new TestHost();
            // The feed holds one account with a balance and no transactions; its temp file is
            // removed once retrieval is done.
            var feedFile = Path.GetTempFileName();
            File.WriteAllText(feedFile, RetrieveTests.Feed("0", RetrieveTests.Account("A", RetrieveTests.Balance(5))));
            using (RetrieveTests.Translate(host, feedFile))
            {
                RetrieveTests.Retrieve(host);
            }

            File.Delete(feedFile);
            Link(host, 1, 2);
            // A rule that applies to all accounts does not block the delete, unlike the rule
            // naming account 3 in RefusalsChangeNothing.
            var rule = RuleTests.Rule("Every account", "rent", (10, 100m, null));
            rule["ApplyToAllAccounts"] = true;
            host.Send("IBankFeedRuleService", "SaveChanges", rule);

            // Null means no refusal; the feed account and its events go together.
            Assert.Null(host.Send(Service, "DeleteBankFeedWithAccount", new[] { 1 }));

            Assert.Empty(host.Send(Service, "GetBankFeedAccounts"));
            using (var context = host.Context())
            {
                Assert.Empty(context.Fetch<BankFeedEventEntity>());
            }
        }

        /// <summary>
        /// Feed account 1 (EDU20000058, account 1) holds approved transactions, 2 (FEED-1, account 3) is named by a
        /// rule, and 3 (IMP2) came from an import.
        /// </summary>
        [Theory]
        [InlineData("GetExistingOrCreateNewBankFeedAccount", "[{ FeedId: 'NEW', InstitutionName: '  ' }]", "BankFeedsInstitutionNameRequired")]
        [InlineData("MergeBankFeedAccounts", "[1, 2]", "BankFeedNotExist")]
        [InlineData("MergeBankFeedAccounts", "[3, 1]", "BankFeedsMergeFailed")]
        [InlineData("AssociateBankFeedWithAccount", "[[{ Id: 1, AccountId: 3, AccountIdDbValue: 1 }]]", "BankFeedsMergeFailed")]
        [InlineData("DeleteBankFeedWithAccount", "[[1]]", "BankFeedHasUnMatchedBankTransaction")]
        [InlineData("DeleteBankFeedWithAccount", "[[2]]", "BankFeedGlobalConnectorUsedByLocalRule")]
        public void RefusalsChangeNothing(string method, string args, string code)
        {
            // Setup order matters for the ids: the import and approval give feed account 1, FEED-1
            // becomes 2 and is linked to account 3, and the statement import for account 2 gives
            // 3.
            var host = ApprovalTests.Imported("2026-11-02,110.00,False,Office Depot");
            host.Send(ApprovalTests.Service, "ApproveTransaction", 1, new[] { new { BankFeedTransactionId = 1, BusinessEventId = 802, MatchingType = BankFeedMatchingType.Match } });
            host.Send(Service, "GetExistingOrCreateNewBankFeedAccount", new { FeedId = "FEED-1", InstitutionName = "Harbour Bank" });
            Link(host, 2, 3);
            ImportFile(host, 2);
            var rule = RuleTests.Rule("Rent", "rent", (10, 100m, null));
            rule["BankFeedRuleAccounts"][0]["AccountId"] = 3;
            host.Send("IBankFeedRuleService", "SaveChanges", rule);
            // The account list is kept as JSON text, so the check after the refusal compares every
            // field at once.
            var before = host.Send(Service, "GetBankFeedAccounts").ToString();

            // Each element of the parsed args becomes one argument, so "[[1]]" passes a single
            // array of ids; an institution name of only spaces counts as missing.
            var error = host.Send(Service, method, JArray.Parse(args).ToArray<object>());

            // Each refusal carries exactly one validation result, and its code is compared by
            // name.
            Assert.Equal(code, (string)error["validationResults"].Single()["Code"]);
            Assert.Equal(before, host.Send(Service, "GetBankFeedAccounts").ToString());
        }

        /// <summary>
        /// Reads the stored feed account by id, sets its ledger account and sends it back as a
        /// one-element JArray; Single throws if no feed account has that id.
        /// </summary>
        private static void Link(TestHost host, int bankFeedAccountId, int accountId)
        {
            var bankFeedAccount = host.Send(Service, "GetBankFeedAccounts").Single(account => (int)account["Id"] == bankFeedAccountId);
            bankFeedAccount["AccountId"] = accountId;
            host.Send(Service, "AssociateBankFeedWithAccount", new JArray(bankFeedAccount));
        }

        /// <summary>
        /// Imports a one-line statement into the given ledger account, a 40.00 credit dated 5 Nov
        /// with dates read day first, which creates an import feed account for that ledger account
        /// and one event.
        /// </summary>
        private static void ImportFile(TestHost host, int accountId)
        {
            ImportTests.AutoMatchQueue();
            host.Send(ImportTests.Service, "Import", accountId, "statement.csv", ImportTests.Statement(ImportTests.Line("2026-11-05", 40, true, "Sale")), "DayMonthYear");
        }
    }
}
