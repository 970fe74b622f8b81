using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    public class AccountTests
    {
        private const string Service = "IBankFeedAccountService";
        private const string EducationImport = "VALNEVIK.Huxley.API.Services.BankFeeds.Education.IBankFeedImportService";

        [Fact]
        public void TheQueriesAnswerFromTheStoredFeedAccounts()
        {
            var host = new TestHost();
            Assert.False((bool)host.Send(Service, "IsBankFeedsSetup"));
            host.Send(EducationImport, "Import", 1, "Date,Amount,IsCredit,Description\n2026-11-02,110.00,False,Office Depot");

            Assert.Equal("EDU20000058", (string)host.Send(Service, "GetBankFeedAccounts").Single()["TranslatorAccountId"]);
            Assert.Equal(1, (int)host.Send(Service, "GetBankFeedAccountsByAccountIds", new[] { 1 }).Single()["Id"]);
            Assert.Empty(host.Send(Service, "GetBankFeedAccountsByAccountIds", new[] { 2 }));
            Assert.Equal(1, (int)host.Send(Service, "GetBankFeedAccountsByTranslatorAccountIds", new object[] { new[] { "EDU20000058" } }).Single()["AccountId"]);
            Assert.Equal("EDU20000058", (string)host.Send(Service, "GetBankFeedAccountsByBankFeedAccountIds", new[] { 1 }).Single()["TranslatorAccountId"]);
            Assert.True((bool)host.Send(Service, "HasBankFeedAccount", 1));
            Assert.False((bool)host.Send(Service, "HasBankFeedAccount", 2));
            Assert.True((bool)host.Send(Service, "IsBankFeedsSetup"));
            Assert.False((bool)host.Send(Service, "HasUnassociatedAccountWithBankTransaction"));
            Assert.Null((DateTime?)host.Send(Service, "GetLatestClosingBalance", 1)["Item1"]);

            var unlinked = host.Send(Service, "GetBankFeedAccounts").Single();
            unlinked["AccountId"] = null;
            host.Send(Service, "AssociateBankFeedWithAccount", new JArray(unlinked));
            Assert.True((bool)host.Send(Service, "HasUnassociatedAccountWithBankTransaction"));
            Assert.False((bool)host.Send(Service, "IsBankFeedsSetup"));
        }

        [Theory]
        [InlineData(1, 250.00)]
        [InlineData(3, -250.00)]
        public void TheLatestClosingBalanceIsTheLastDatedOneADayEarlierAndNegatedForACreditCard(int accountId, double expected)
        {
            var host = new TestHost();
            Store(host, new BankFeedAccountEntity { AccountId = accountId, TranslatorAccountId = "FEED-1" });
            Store(host,
                new BankFeedEventEntity { BankFeedAccountId = 1, BalanceDate = new DateTime(2026, 11, 2), ClosingBalanceAmount = 250m },
                new BankFeedEventEntity { BankFeedAccountId = 1, BalanceDate = new DateTime(2026, 10, 2), ClosingBalanceAmount = 90m },
                new BankFeedEventEntity { BankFeedAccountId = 1, BalanceDate = new DateTime(2026, 11, 9) });

            var balance = host.Send(Service, "GetLatestClosingBalance", accountId);

            Assert.Equal(new DateTime(2026, 11, 1), (DateTime)balance["Item1"]);
            Assert.Equal((decimal)expected, (decimal)balance["Item2"]);
        }

        [Fact]
        public void AFeedAccountIsCreatedFoundLinkedAndRelinked()
        {
            var host = new TestHost();
            var details = new { FeedId = "FEED-1", Name = "Savings", Number = "87654321", InstitutionName = "Harbour Bank", IsLinkedAccountAutoCreated = true };

            var created = host.Send(Service, "GetExistingOrCreateNewBankFeedAccount", details);
            Assert.Equal((int)created["Id"], (int)host.Send(Service, "GetExistingOrCreateNewBankFeedAccount", new { FeedId = "FEED-1", InstitutionName = "Other" })["Id"]);
            using (var context = host.Context())
            {
                Assert.Equal((int)created["BankId"], context.Fetch<BankEntity>().Single(bank => bank.Name == "Harbour Bank").Id);
            }

            Assert.False((bool)host.Send(Service, "IsBankFeedsSetup"));

            created["AccountId"] = 2;
            Assert.Empty(host.Send(Service, "AssociateBankFeedWithAccount", new JArray(created)));
            Assert.True((bool)host.Send(Service, "IsBankFeedsSetup"));

            var linked = host.Send(Service, "GetBankFeedAccounts").Single();
            linked["AccountId"] = 3;
            Assert.Equal(new[] { 2 }, host.Send(Service, "AssociateBankFeedWithAccount", new JArray(linked)).Select(id => (int)id));
            var relinked = host.Send(Service, "GetBankFeedAccounts").Single();
            Assert.Equal(3, (int)relinked["AccountId"]);
            Assert.False((bool)relinked["IsLinkedAccountAutoCreated"]);
        }

        [Fact]
        public void MergingMovesTheImportFeedAccountsEventsAndLinkToTheOtherAndDeletesIt()
        {
            var host = new TestHost();
            var fromFeed = (int)host.Send(Service, "GetExistingOrCreateNewBankFeedAccount", new { FeedId = "FEED-1", InstitutionName = "Harbour Bank" })["Id"];
            Store(host, new BankFeedAccountEntity { AccountId = 1, TranslatorAccountId = "IMP1" });
            Store(host, new BankFeedEventEntity { BankFeedAccountId = 2 });

            Assert.Null(host.Send(Service, "MergeBankFeedAccounts", 2, fromFeed));

            var merged = host.Send(Service, "GetBankFeedAccounts").Single();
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
            Store(host, new BankFeedAccountEntity { AccountId = 2, TranslatorAccountId = "FEED-1" });
            Store(host, new BankFeedEventEntity { BankFeedAccountId = 1, BalanceDate = new DateTime(2026, 11, 2), ClosingBalanceAmount = 10m });
            Store(host, new BankFeedRuleEntity { Name = "Every account", ApplyToAllAccounts = true }, new BankFeedRuleAccountEntity { BankFeedRuleId = 1, AccountId = 1 });

            Assert.Null(host.Send(Service, "DeleteBankFeedWithAccount", new[] { 1 }));

            Assert.Empty(host.Send(Service, "GetBankFeedAccounts"));
            using (var context = host.Context())
            {
                Assert.Empty(context.Fetch<BankFeedEventEntity>());
            }
        }

        /// <summary>
        /// Feed account 1 (EDU20000058, account 1) holds approved transactions, 2 (FEED-1, account 2) is named by a
        /// rule, and 3 (IMP3) came from an import.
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
            var host = new TestHost();
            host.Send(EducationImport, "Import", 1, "Date,Amount,IsCredit,Description\n2026-11-02,110.00,False,Office Depot");
            using (var context = host.Context())
            {
                var transactions = context.Fetch<BankFeedTransactionEntity>();
                transactions.ForEach(transaction => transaction.FeedTransactionStatus = FeedTransactionStatus.Added);
                context.Write(database => transactions.ForEach(database.Save));
                context.Commit();
            }

            Store(host, new BankFeedAccountEntity { AccountId = 2, TranslatorAccountId = "FEED-1" }, new BankFeedAccountEntity { TranslatorAccountId = "IMP3" });
            Store(host, new BankFeedRuleEntity { Name = "Rent" }, new BankFeedRuleAccountEntity { BankFeedRuleId = 1, AccountId = 2 });
            var before = host.Send(Service, "GetBankFeedAccounts").ToString();

            var error = host.Send(Service, method, JArray.Parse(args).ToArray<object>());

            Assert.Equal(code, (string)error["validationResults"].Single()["Code"]);
            Assert.Equal(before, host.Send(Service, "GetBankFeedAccounts").ToString());
        }

        private static void Store(TestHost host, params IRow[] rows)
        {
            using (var context = host.Context())
            {
                context.Write(database => rows.ToList().ForEach(database.Save));
                context.Commit();
            }
        }
    }
}
