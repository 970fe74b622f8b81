/*
 * Tests the education import service and its CSV row parser. The service tests send CSV text with
 * a Date, Amount, IsCredit, Description header for account 1 and read back the feed account,
 * events and transactions. A row with an impossible date must fail the whole import and store no
 * feed account or transaction. The parser tests call
 * ImportBankFeedDataRowParser.Instance.ToTransactions directly and enumerate the result with
 * ToList inside Assert.Throws, so refusals raised during enumeration are caught too.
 */
using System;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Education;
using VALNEVIK.Huxley.ValidationFramework;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    public class EducationImportTests
    {
        private const string Service = "VALNEVIK.Huxley.API.Services.BankFeeds.Education.IBankFeedImportService";
        private const string Header = "Date,Amount,IsCredit,Description\n";

        [Fact]
        public void ImportStoresTheRowsAsOneEventOfTheAccountsFeed()
        {
            var host = new TestHost();

            // Two imports into account 1 are expected to give two events on the same feed account.
            Assert.Null(host.Send(Service, "Import", 1, Header + "2026-11-02,110.00,False,Office Depot\n2026-11-03,55.50,True,INV-1001"));
            Assert.Null(host.Send(Service, "Import", 1, Header + "2026-11-04,20,False,Coffee"));

            using (var context = host.Context())
            {
                var feedAccount = host.Repository<IBankFeedAccountRepository>().GetBankFeedAccountsByAccountIds(context, new[] { 1 }).Single();
                var events = context.Fetch<BankFeedEventEntity>();
                Assert.Equal(new[] { feedAccount.Id, feedAccount.Id }, events.Select(e => e.BankFeedAccountId));
                // Only the first event's rows, expected in file order.
                var transactions = context.Fetch<BankFeedTransactionEntity>().Where(t => t.BankFeedEventId == events[0].Id).ToList();
                Assert.Equal(new[] { 110.00m, 55.50m }, transactions.Select(t => t.Amount));
                Assert.Equal(new[] { false, true }, transactions.Select(t => t.IsCredit));
                Assert.Equal(new DateTime(2026, 11, 3), transactions[1].Date);
                Assert.Equal("Harbour Bank", context.Fetch<BankEntity>().Single().Code);
            }
        }

        [Fact]
        public void ABadRowFailsTheImportAndNothingIsStored()
        {
            var host = new TestHost();

            // The second row's day does not exist in its month; the valid first row must not be
            // stored either.
            var error = host.Send(Service, "Import", 1, Header + "2026-11-02,110.00,False,Office Depot\n2026-11-31,5,False,Bad date");

            Assert.Equal(typeof(HuxleyValidationException).FullName, (string)error["type"]);
            Assert.Equal(nameof(ValidationCodes.ValidationCodeBankFeedsImportInvalidDate), (string)error["validationResults"][0]["Code"]);
            using (var context = host.Context())
            {
                Assert.Empty(context.Fetch<BankFeedAccountEntity>());
                Assert.Empty(context.Fetch<BankFeedTransactionEntity>());
            }
        }

        /// <summary>
        /// An amount with three decimals, the flag yes, and a description over forty characters
        /// each give their own code.
        /// </summary>
        [Theory]
        [InlineData("2026-11-02,10.123,False,Rent", ValidationCodes.ValidationCodeBankFeedsImportInvalidAmount)]
        [InlineData("2026-11-02,10,yes,Rent", ValidationCodes.ValidationCodeBankFeedsImportInvalidIsCredit)]
        [InlineData("2026-11-02,10,False,A description that runs past forty characters", ValidationCodes.ValidationCodeBankFeedsImportInvalidDescription)]
        public void TheParserRefusesABadRow(string row, ValidationCodes code)
        {
            var error = Assert.Throws<HuxleyValidationException>(() => ImportBankFeedDataRowParser.Instance.ToTransactions(Header + row).ToList());

            Assert.Equal(code, ((ValidationResult)error.ValidationResults.Single()).Code);
        }

        [Fact]
        public void TheParserRefusesAFileWithoutAMandatoryColumnAndKeepsRowsAfterABlankLineOut()
        {
            // A header without Amount and IsCredit gives both missing-field codes, in that order.
            var error = Assert.Throws<HuxleyValidationException>(() => ImportBankFeedDataRowParser.Instance.ToTransactions("Date,Description\n2026-11-02,Rent").ToList());
            Assert.Equal(new[] { ValidationCodes.ValidationCodeBankFeedsMandatoryAmountFieldMissing, ValidationCodes.ValidationCodeBankFeedsMandatoryIsCreditFieldMissing },
                error.ValidationResults.Cast<ValidationResult>().Select(r => r.Code));

            // Columns may come in any order and the flag in upper case. 12.500 is read as 12.5.
            // The row after the blank line is kept out, so its bad date raises nothing.
            var parsed = ImportBankFeedDataRowParser.Instance.ToTransactions("Amount,IsCredit,Date\n12.500,TRUE,2026-11-02\n\n1,False,bad").ToList();
            Assert.Equal(12.5m, parsed.Single().Amount);
            Assert.True(parsed.Single().IsCredit);
        }
    }
}
