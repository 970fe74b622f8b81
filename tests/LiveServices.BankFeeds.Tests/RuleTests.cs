/*
 * Exercises the bank feed rule service through the TestHost. Tests save rules built by Rule, read
 * them back by name and id, clear category and job references, and delete rules with and without
 * validation. DeleteWithValidation calls the raw JSON endpoint so a test can read the result flag
 * and validationResults, or the error, from the response.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    public class RuleTests
    {
        private const string Service = "IBankFeedRuleService";

        /// <summary>
        /// Builds a spending rule in category 12 for bank account 1 with one Description-contains
        /// condition. Each tuple becomes an allocation holding an account, a percentage and an
        /// optional job. MatchingTests uses it too.
        /// </summary>
        internal static JObject Rule(string name, string condition, params (int accountId, decimal percentage, int? jobId)[] allocations)
        {
            return new JObject
            {
                ["Name"] = name,
                ["IsActive"] = true,
                ["RuleType"] = (int)BankFeedRuleType.Spending,
                ["CategoryId"] = 12,
                ["BankFeedRuleAccounts"] = new JArray(new JObject { ["AccountId"] = 1 }),
                ["BankFeedRuleAllocations"] = new JArray(allocations.Select(a => new JObject { ["AccountId"] = a.accountId, ["Percentage"] = a.percentage, ["JobId"] = a.jobId })),
                ["BankFeedRuleConditions"] = new JArray(new JObject { ["CriteriaField"] = (int)BankFeedRuleCriteriaField.Description, ["CriteriaMatch"] = (int)BankFeedRuleMatchCriteria.Contains, ["CriteriaValue"] = condition })
            };
        }

        /// <summary>
        /// With the null second argument the response carries result and validationResults; a
        /// missing rule comes back under error instead.
        /// </summary>
        private static JObject DeleteWithValidation(TestHost host, int id)
        {
            return JObject.Parse(host.Call(new JObject { ["service"] = Service, ["method"] = "DeleteItem", ["args"] = new JArray(id, null) }.ToString()));
        }

        [Fact]
        public void ASavedRuleIsReadBackWithItsPartsAndASaveReplacesItsAllocations()
        {
            var host = new TestHost();

            // The 60 and 40 percent allocations are read back in saved order, with account 10's
            // details joined in.
            var id = (int)host.Send(Service, "SaveChanges", Rule("Rent", "rent", (10, 60m, null), (11, 40m, null)));

            var byName = host.Send(Service, "GetItemByName", "Rent");
            Assert.Equal(id, (int)byName["Id"]);
            Assert.Equal(new[] { 10, 11 }, byName["BankFeedRuleAllocations"].Select(a => (int)a["AccountId"]));
            Assert.Equal("Office Supplies", (string)byName["BankFeedRuleAllocations"][0]["Account"]["AccountName"]);
            Assert.Equal(1, (int)byName["BankFeedRuleAccounts"].Single()["AccountId"]);
            Assert.Equal("rent", (string)host.Send(Service, "GetRuleByIdWithAccountsAllocationsConditions", new[] { id }).Single()["BankFeedRuleConditions"].Single()["CriteriaValue"]);
            Assert.Equal(id, (int)host.Send(Service, "GetAllRulesWithAccounts").Single()["Id"]);

            // Saving with the same Id updates the rule. Afterwards only the single new allocation
            // and one condition remain stored, so allocations are replaced rather than added to.
            var changed = Rule("Rent", "rent", (11, 100m, null));
            changed["Id"] = id;
            Assert.Equal(id, (int)host.Send(Service, "SaveChanges", changed));

            var allocations = host.Send(Service, "GetRuleByIdWithAccountsAllocationsConditions", new[] { id }).Single()["BankFeedRuleAllocations"];
            Assert.Equal(11, (int)allocations.Single()["AccountId"]);
            using (var context = host.Context())
            {
                Assert.Single(context.Fetch<BankFeedRuleAllocationEntity>());
                Assert.Single(context.Fetch<BankFeedRuleConditionEntity>());
            }
        }

        [Fact]
        public void CategoryAndJobReferencesAreClearedAndAnUnusedRuleIsDeleted()
        {
            var host = new TestHost();
            var id = (int)host.Send(Service, "SaveChanges", Rule("Rent", "rent", (10, 60m, 7), (11, 40m, null)));

            // Job 7 is referenced only through the first allocation.
            Assert.True((bool)host.Send(Service, "HasReferencedToCategory", 12));
            Assert.True((bool)host.Send(Service, "HasReferencedToJob", 7));
            host.Send(Service, "RemoveCategoryReferenced", 12);
            host.Send(Service, "RemoveJobReferenced", 7);
            Assert.False((bool)host.Send(Service, "HasReferencedToCategory", 12));
            Assert.False((bool)host.Send(Service, "HasReferencedToJob", 7));

            var answer = DeleteWithValidation(host, id);

            // A true result with no validation results means the rule is deleted, and its
            // allocations go with it.
            Assert.True((bool)answer["result"]);
            Assert.Empty(answer["validationResults"]);
            Assert.Empty(host.Send(Service, "GetAllRulesWithAccounts"));
            using (var context = host.Context())
            {
                Assert.Empty(context.Fetch<BankFeedRuleAllocationEntity>());
            }
        }

        [Fact]
        public void ARuleThatCreatedAnEventIsKeptWithAWarningUntilDeletedWithoutValidation()
        {
            var host = ApprovalTests.Imported();
            var rule = Rule("Office", "office", (64, 100m, null));
            rule["BankFeedRuleAllocations"][0]["TaxInclusive"] = true;
            var id = (int)host.Send(Service, "SaveChanges", rule);
            host.Send(ApprovalTests.Service, "ApproveTransaction", 1, new[] { new { BankFeedTransactionId = 1, BankFeedRuleId = id, MatchingType = BankFeedMatchingType.AutoCreateEventMatching } });

            var answer = DeleteWithValidation(host, id);

            // Validated deletion of a rule in use is refused with a warning, and the rule stays;
            // the DeleteItem call below, given only the id, removes it anyway.
            Assert.False((bool)answer["result"]);
            Assert.Equal("BankFeedRuleInUse", (string)answer["validationResults"].Single()["Code"]);
            Assert.Equal("Warning", (string)answer["validationResults"].Single()["Severity"]);
            Assert.Single(host.Send(Service, "GetAllRulesWithAccounts"));

            host.Send(Service, "DeleteItem", id);
            Assert.Empty(host.Send(Service, "GetAllRulesWithAccounts"));
        }

        [Fact]
        public void DeletingARuleThatDoesNotExistThrowsObjectDoesntExist()
        {
            // Id 42 does not exist on a fresh host, and the code arrives under error rather than
            // as a result.
            var error = DeleteWithValidation(new TestHost(), 42);

            Assert.Equal("ObjectDoesntExist", (string)error["error"]["validationResults"].Single()["Code"]);
        }
    }
}
