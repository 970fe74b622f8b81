/*
 * Exercises the bank feed approval service through a TestHost. Each test starts from a fresh host
 * holding a two-line statement for account 1, then calls services by interface and method name. It
 * checks the answer JSON, the stored transaction status, the journal line's Cleared flag and the
 * events recorded by the host's emitter. Approval links a feed transaction to a journal line,
 * either through a business event or through a rule that creates a spend money event. Unapprove,
 * hide, dismissal and import deletion then undo or change those links. Refusals come back as JSON
 * whose validationResults carry a code, so the tests compare codes instead of catching exceptions.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds;
using VALNEVIK.Huxley.Utilities.DataPlatformTelemetry;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    public class ApprovalTests
    {
        /// <summary>
        /// Service name passed to host.Send for most calls in this class; other services are
        /// written out in full where they are called.
        /// </summary>
        internal const string Service = "IBankFeedsService";

        /// <summary>
        /// Account 1's statement: transaction 1, a debit of 110.00, and transaction 2, a credit of 55.00, in event 1.
        /// </summary>
        internal static TestHost Imported(string rows = "2026-11-02,110.00,False,Office Depot\n2026-11-03,55.00,True,INV-2001 Harbour Cafe")
        {
            // A new host per call means no test sees another test's rows.
            var host = new TestHost();
            // The header row is prepended here, so callers pass only data rows; the education
            // import takes the account id and the CSV text.
            host.Send("VALNEVIK.Huxley.API.Services.BankFeeds.Education.IBankFeedImportService", "Import", 1, "Date,Amount,IsCredit,Description\n" + rows);
            return host;
        }

        /// <summary>
        /// Gives one number per emitted event, in emission order, by summing UncodedDelta over that
        /// event's statistics. For example, a single approval is expected to give [-1]. Cast throws
        /// if any recorded event is not an IEvent of BankfeedEventPayload.
        /// </summary>
        internal static int[] UncodedDeltas(TestHost host)
        {
            return ((EventEmitter)host.CompanyFile.Container.Resolve<IEventEmitter>()).Events.Cast<IEvent<BankfeedEventPayload>>()
                .Select(e => e.Payload.TransactionStatistics.Sum(s => s.UncodedDelta)).ToArray();
        }

        /// <summary>
        /// Reads through a fresh context so the status comes from the store and not from an entity
        /// returned earlier; Single throws if no transaction has that id.
        /// </summary>
        internal static FeedTransactionStatus Status(TestHost host, int transactionId)
        {
            using (var context = host.Context())
            {
                return context.Fetch<BankFeedTransactionEntity>().Single(t => t.Id == transactionId).FeedTransactionStatus;
            }
        }

        /// <summary>
        /// Builds a one-element Match batch. Tests set either journalLineId or businessEventId and
        /// leave the other null, so Line(1, businessEventId: 802) leaves the journal line for the
        /// service to find.
        /// </summary>
        private static object Line(int transactionId, int? journalLineId = null, int? businessEventId = null)
        {
            return new[] { new { BankFeedTransactionId = transactionId, JournalLineId = journalLineId, BusinessEventId = businessEventId, MatchingType = BankFeedMatchingType.Match } };
        }

        /// <summary>
        /// Writes a reconciled date straight to the database, bypassing the services, so later
        /// calls meet a line that is already reconciled.
        /// </summary>
        private static void Reconcile(TestHost host, int journalLineId)
        {
            var journalLine = host.CompanyFile.Connection.Database.Find<JournalLineEntity>(journalLineId);
            journalLine.ReconciledDate = new DateTime(2026, 11, 30);
            host.CompanyFile.Connection.Database.Save(journalLine);
        }

        [Fact]
        public void ApproveLinksTheTransactionToTheBankLineOfItsBusinessEvent()
        {
            var host = Imported();

            var approved = host.Send(Service, "ApproveTransaction", 1, Line(1, businessEventId: 802));

            Assert.Equal(801, (int)approved.Single()["JournalLineId"]);
            Assert.Equal(new[] { 1 }, host.Send(Service, "HasBankTransactionApproved", new[] { 1 }).ToObject<int[]>());
            Assert.Equal(1, (int)host.Send(Service, "GetBankFeedJournalLineByJournalLineIds", new[] { 801 }).Single()["BankFeedTransactionId"]);
            Assert.Equal(801, (int)host.Send(Service, "GetBankFeedJournalLineByBankFeedTransactionIds", new[] { 1 }).Single()["JournalLineId"]);
            Assert.Equal(FeedTransactionStatus.Approved, Status(host, 1));
            // Approval is expected to set Cleared on the journal line; the unapprove test expects
            // it to be cleared again.
            Assert.True(host.CompanyFile.Connection.Database.Find<JournalLineEntity>(801).Cleared);
            // The one approval is expected to lower the uncoded count by one.
            Assert.Equal(new[] { -1 }, UncodedDeltas(host));
            // Exactly one telemetry event is expected; Item3 holds its payload, which echoes the
            // matching type that was sent.
            var telemetry = ((DataPlatformTelemetryPublisher)host.CompanyFile.Container.Resolve<IDataPlatformTelemetryPublisher>()).Events.Single();
            Assert.Equal("Match", ((BankFeedAutoMatchTelemetryPayload)telemetry.Item3).MatchingType);
        }

        [Theory]
        [InlineData(2, 801, false, "BankFeedsTransactionAmountMismatch")]
        [InlineData(1, 802, false, "BankFeedsJournalLineIdRequired")]
        [InlineData(1, 801, true, "JournalLineAlreadyReconciled")]
        [InlineData(1, null, true, "BankFeedsJournalLineIdRequired")]
        public void ApproveRefusesALineThatDoesNotMatchItsJournalLineOrIsApproved(int transactionId, int? journalLineId, bool approvedBefore, string code)
        {
            var host = Imported();
            // The earlier approval leaves one link in place, which the last assertion counts.
            if (approvedBefore)
            {
                host.Send(Service, "ApproveTransaction", 1, Line(transactionId, 801));
            }

            // A line without an id goes with a line of transaction 2, so the request still reaches the check of approved transactions.
            var lines = JArray.FromObject(Line(transactionId, journalLineId));
            if (journalLineId == null)
            {
                // JArray.Merge with default settings concatenates arrays, so the batch becomes the
                // id-less line followed by transaction 2's line.
                lines.Merge(JArray.FromObject(Line(2, 801)));
            }

            var error = host.Send(Service, "ApproveTransaction", 1, lines);

            Assert.Equal(code, (string)error["validationResults"][0]["Code"]);
            // A refused batch must add no link: the count stays at 1 after an earlier approval and
            // at 0 otherwise.
            Assert.Equal(approvedBefore ? 1 : 0, host.Send(Service, "GetBankFeedJournalLineByBankFeedTransactionIds", new[] { transactionId }).Count());
        }

        [Theory]
        [InlineData(true, false, false, null)]
        [InlineData(true, true, false, "BankFeedsDateLocked")]
        [InlineData(true, true, true, null)]
        [InlineData(false, false, true, "BankFeedMatchRuleNotFound")]
        public void ARuleLineIsApprovedAgainstTheSpendMoneyItsRuleCreatesOrSkippedWhenIgnoringTheEnginesRefusal(bool knownRule, bool locked, bool ignoreErrors, string refusal)
        {
            var host = Imported();
            // The allocation is marked tax inclusive so that the 110.00 debit splits into 100.00
            // plus the 10.00 tax asserted below.
            var rule = RuleTests.Rule("Fuel", "office", (64, 100m, null));
            rule["BankFeedRuleAllocations"][0]["TaxInclusive"] = true;
            // SaveChanges answers with the new rule id, which the approval request quotes.
            var ruleId = (int)host.Send("IBankFeedRuleService", "SaveChanges", rule);
            // The lock date set on the next line is later than transaction 1's date, so turning
            // LockPeriods on puts that transaction inside the locked period.
            var preferences = ((CompanyFile)host.CompanyFile).Preferences;
            (preferences.LockPeriods, preferences.LockDate) = (locked, new DateTime(2026, 11, 3));

            // AutoCreateEventMatching with a rule id asks for the spend money to be created from
            // that rule. Id 99 is never saved, so that row names an unknown rule. The last
            // argument is ignoreErrors.
            var answer = host.Send(Service, "ApproveTransaction", 1,
                new[] { new { BankFeedTransactionId = 1, BankFeedRuleId = knownRule ? ruleId : 99, MatchingType = BankFeedMatchingType.AutoCreateEventMatching } }, ignoreErrors);

            // A refusal arrives as a JObject and a success as an array, so the pattern gives null
            // on success.
            Assert.Equal(refusal, answer is JObject error ? (string)error["validationResults"][0]["Code"] : null);
            var spendMoney = host.CompanyFile.Connection.Database.Rows<CashPaymentEvent>().SingleOrDefault();
            // Spend money must exist only when nothing was refused and periods are unlocked. In
            // the locked row with ignoreErrors, no refusal comes back, yet no event is made and
            // the transaction stays New.
            Assert.Equal(refusal == null && !locked, spendMoney != null);
            if (spendMoney != null)
            {
                // The created payment carries event id EFT, records the rule that made it, and has
                // the 10.00 tax from the inclusive allocation.
                Assert.Equal(("EFT", ruleId, 10.00m), (spendMoney.EventId, spendMoney.BFCreationRuleId, ((CashPaymentEventLine)spendMoney.Lines.Single()).TaxAmount));
                // The answer's journal line points back to the created payment.
                Assert.Equal(spendMoney.Id, (int)answer.Single()["JournalLine"]["JournalParent"]["BusinessEventId"]);
                // The single emitted event records one auto-coded transaction.
                Assert.Equal(1, ((EventEmitter)host.CompanyFile.Container.Resolve<IEventEmitter>()).Events.Cast<IEvent<BankfeedEventPayload>>().Single().Payload.TransactionStatistics.Single().AutoCodedDelta);
            }

            Assert.Equal(spendMoney != null ? FeedTransactionStatus.Approved : FeedTransactionStatus.New, Status(host, 1));
        }

        [Theory]
        [InlineData("UnapproveTransaction", false, null)]
        [InlineData("UnapproveTransactionByJournalLineIds", false, null)]
        [InlineData("UnapproveTransaction", true, "JournalLineAlreadyReconciled")]
        [InlineData("UnapproveTransactionByJournalLineIds", true, null)]
        public void UnapproveRemovesTheLinkUnlessAReconciledLineRefusesTheBatch(string method, bool reconciled, string refusal)
        {
            var host = Imported();
            host.Send(Service, "ApproveTransaction", 1, Line(1, businessEventId: 802));
            if (reconciled)
            {
                Reconcile(host, 801);
            }

            // UnapproveTransaction takes link records, and the other method takes journal line
            // ids. The object cast keeps the array as one argument; without it, an array of a
            // reference element type would itself fill Send's variable arguments.
            var error = method == "UnapproveTransaction"
                ? host.Send(Service, method, (object)new[] { new { Id = 1, BankFeedTransactionId = 1, JournalLineId = 801 } })
                : host.Send(Service, method, new[] { 801 });

            // On success error is null, and the null-conditional makes the expected code null too.
            Assert.Equal(refusal, (string)error?["validationResults"][0]["Code"]);
            // In the by-journal-line-ids row with a reconciled line, no refusal is expected, so
            // the link, status and Cleared flag are all undone there as well.
            var unapproved = refusal == null;
            Assert.Equal(unapproved ? FeedTransactionStatus.New : FeedTransactionStatus.Approved, Status(host, 1));
            Assert.Equal(unapproved, host.Send(Service, "GetBankFeedJournalLineByBankFeedTransactionIds", new[] { 1 }).Count() == 0);
            Assert.Equal(!unapproved, host.CompanyFile.Connection.Database.Find<JournalLineEntity>(801).Cleared);
            // A successful unapprove adds a second event of +1 after the approval's -1; a refused
            // batch adds none.
            Assert.Equal(unapproved ? new[] { -1, 1 } : new[] { -1 }, UncodedDeltas(host));
        }

        [Fact]
        public void HideUnhideAndNoteChangeTheTransactions()
        {
            var host = Imported();

            // Both transactions are hidden before transaction 2 is unhidden, so only transaction 1
            // ends Hidden.
            host.Send(Service, "HideTransactions", new[] { 1, 2 });
            host.Send(Service, "UnhideTransactions", new[] { 2 });
            host.Send(Service, "UpdateBankFeedsTransactionNote", 1, "Paid by card");

            Assert.Equal((FeedTransactionStatus.Hidden, FeedTransactionStatus.New), (Status(host, 1), Status(host, 2)));
            Assert.Equal("Paid by card", host.CompanyFile.Connection.Database.Find<BankFeedTransactionEntity>(1).Note);
            // Expected deltas: -1 and -1 for the two hidden transactions, then +1 for unhiding
            // transaction 2; the note update adds no event.
            Assert.Equal(new[] { -1, -1, 1 }, UncodedDeltas(host));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 2)]
        public void DismissedSuggestionsAreStoredOnceAndFilteredOutWhenTheSettingIsOn(bool filterOn, int kept)
        {
            var host = Imported();
            ((HuxleyConfigurationSettings)host.Application.ConfigurationSettings).IsRecordSuggestionDismissalFilterEnabled = filterOn;

            // The same pair is sent twice in one batch; the last assertion expects a single stored
            // row.
            host.Send(Service, "DismissRecordSuggestions", (object)new[] { new { BankFeedTransactionId = 2, BusinessEventId = 801 }, new { BankFeedTransactionId = 2, BusinessEventId = 801 } });
            host.Send(Service, "DismissCategorySuggestion", new { BankFeedTransactionId = 2, AccountId = 63 });
            // The repeated category dismissal must also leave a single entry for the transaction.
            host.Send(Service, "DismissCategorySuggestion", new { BankFeedTransactionId = 2, AccountId = 63 });

            // With the filter on, the dismissed pair (2, 801) is removed and only 802 remains,
            // giving 1. With it off, both pairs pass, giving 2. Either way 802 comes last.
            var candidates = host.Send(Service, "FilterRecordDismissals", (object)new[] { new { BankFeedTransactionId = 2, BusinessEventId = 801 }, new { BankFeedTransactionId = 2, BusinessEventId = 802 } });
            Assert.Equal(kept, candidates.Count());
            Assert.Equal(802, (int)candidates.Last()["BusinessEventId"]);
            Assert.Equal(63, (int)host.Send(Service, "GetCategorySuggestionDismissals", new[] { 2 }).Single()["AccountId"]);
            Assert.Single(host.CompanyFile.Connection.Database.Rows<RecordSuggestionDismissalEntity>());
        }

        /// <summary>
        /// An empty batch gives ArgumentException. A zero transaction id, or a negative event id in
        /// the second pair, gives ArgumentOutOfRangeException. The first pair is always valid, so
        /// the refusal has to come from the second pair.
        /// </summary>
        [Theory]
        [InlineData(0, 0, "System.ArgumentException")]
        [InlineData(0, 801, "System.ArgumentOutOfRangeException")]
        [InlineData(2, -1, "System.ArgumentOutOfRangeException")]
        public void DismissingRecordSuggestionsRefusesAnEmptyBatchOrANonPositiveId(int transactionId, int businessEventId, string type)
        {
            var host = Imported();
            var pairs = transactionId == 0 && businessEventId == 0
                ? new object[0]
                : new object[] { new { BankFeedTransactionId = 2, BusinessEventId = 801 }, new { BankFeedTransactionId = transactionId, BusinessEventId = businessEventId } };

            // The batch is wrapped in an object array so it reaches the service as one argument;
            // the answer's type field names the exception raised.
            Assert.Equal(type, (string)host.Send(Service, "DismissRecordSuggestions", new object[] { pairs })["type"]);
            // The valid first pair must not be stored either, so the test expects the whole batch
            // to be checked before anything is written.
            Assert.Empty(host.CompanyFile.Connection.Database.Rows<RecordSuggestionDismissalEntity>());
        }

        /// <summary>
        /// An invoice paid when it was made: its sale journal takes the 55.00 into account 1.
        /// </summary>
        private static int PaidInvoice(TestHost host)
        {
            var database = host.CompanyFile.Connection.Database;
            // A completed invoice for the same amount as transaction 2's credit, dated the same
            // day.
            var invoice = new BusinessEventEntity { EventOfType = BusinessEventOfType.CustomerInvoice, Status = BusinessEventStatus.Completed, EventId = "INV-3001", DateOccurred = new DateTime(2026, 11, 3), TotalAmount = 55.00m };
            database.Save(invoice);
            var journal = new JournalTransactionEntity { BusinessEventId = invoice.Id, DateOccurred = invoice.DateOccurred, JournalType = SourceJournalType.SaleJournalType };
            database.Save(journal);
            // A debit to account 1 and an equal credit to account 11 keep the journal balanced.
            database.Save(new JournalLineEntity { JournalTransactionId = journal.Id, AccountId = 1, IsCredit = false, Amount = 55.00m });
            database.Save(new JournalLineEntity { JournalTransactionId = journal.Id, AccountId = 11, IsCredit = true, Amount = 55.00m });
            // Returns the business event id, not the journal id, because the approval below
            // matches on the event.
            return invoice.Id;
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        [InlineData(false, true)]
        public void DeletingAnImportRemovesItsTransactionsAndDeletesOrReversesTheEventsItsApprovalCreated(bool changeable, bool sale)
        {
            var host = Imported();
            ((CompanyFile)host.CompanyFile).Preferences.ChangeableTransactions = changeable;
            // The spend money path allocates transaction 1's 110.00 through
            // AllocateBankTransaction, which answers with the created event's id. The sale path
            // uses the paid invoice instead.
            var eventId = sale ? PaidInvoice(host) : (int)host.Send(Service, "AllocateBankTransaction", AllocationTests.Allocation(1, "SpendMoney", (64, 60, 110.00m)))["BusinessEventId"];
            if (sale)
            {
                // Transaction 2 is approved against the existing invoice event.
                host.Send(Service, "ApproveTransaction", 1, new[] { new { BankFeedTransactionId = 2, BusinessEventId = eventId, MatchingType = BankFeedMatchingType.AutoCreateEventMatching } });
            }

            // Deletion goes through the non-education import service for event 1 and answers null
            // on success.
            Assert.Null(host.Send("VALNEVIK.Huxley.API.Services.BankFeeds.Import.IBankFeedImportService", "DeleteImportInformationAndTransactions", 1));

            var database = host.CompanyFile.Connection.Database;
            Assert.Empty(database.Rows<BankFeedTransactionEntity>());
            Assert.Empty(database.Rows<BankFeedEventEntity>());
            Assert.Empty(database.Rows<BankFeedJournalLineEntity>());
            // With ChangeableTransactions on, the event is expected to be deleted and no reversal
            // to exist. With it off, the event stays and a reversal is added with the negated
            // total: -55.00 for the sale, -110.00 for spend money.
            Assert.Equal(!changeable, database.Find<BusinessEventEntity>(eventId) != null);
            Assert.Equal(!changeable, database.Rows<BusinessEventEntity>().Any(e => e.TotalAmount == (sale ? -55.00m : -110.00m) && e.Memo.StartsWith("Reversal of")));
            // -1 from the approval or allocation, then +1 from the deletion.
            Assert.Equal(new[] { -1, 1 }, UncodedDeltas(host));
        }

        /// <summary>
        /// Event 9 was never imported, so it is refused as unknown. A lock date covering the
        /// approved line is an error. A reconciled line is only a warning.
        /// </summary>
        [Theory]
        [InlineData(9, false, false, "BankFeedsEventIdNotExists", "Error")]
        [InlineData(1, true, false, "BankFeedsDateLocked", "Error")]
        [InlineData(1, false, true, "JournalLineAlreadyReconciled", "Warning")]
        public void DeletingAnImportRefusesAnUnknownEventOrLockedLinesAndWarnsOfReconciledOnes(int bankFeedEventId, bool locked, bool reconciled, string code, string severity)
        {
            var host = Imported();
            var preferences = ((CompanyFile)host.CompanyFile).Preferences;
            (preferences.LockPeriods, preferences.LockDate) = (locked, new DateTime(2026, 11, 3));
            host.Send(Service, "ApproveTransaction", 1, Line(1, businessEventId: 802));
            if (reconciled)
            {
                Reconcile(host, 801);
            }

            var error = host.Send(Service, "DeleteImportInformationAndTransactions", bankFeedEventId);

            Assert.Equal((code, severity), ((string)error["validationResults"][0]["Code"], (string)error["validationResults"][0]["Severity"]));
            // Only the warning row lets the deletion go ahead, removing both transactions; after
            // an error both remain.
            Assert.Equal(reconciled ? 0 : 2, host.CompanyFile.Connection.Database.Rows<BankFeedTransactionEntity>().Count);
        }
    }
}
