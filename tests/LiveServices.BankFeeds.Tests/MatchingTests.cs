/*
 * Drives the bank feed matching service end to end through a TestHost, with a fresh host for each
 * test. A test imports CSV bank lines through the import service, and sometimes saves a rule or
 * writes business events, journal transactions and journal lines straight into the in-memory
 * database. It then sends a matching call and checks the returned JSON lists. Ids maps
 * descriptions to stored line ids, and Pairs turns each returned list into ordered id pairs, so
 * expectations compare whole sequences in order. The company data described in the class summary
 * supplies ids such as 701, which is a journal line in one list and a business event in another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using Xunit;

namespace LiveServices.BankFeeds.Tests
{
    /// <summary>
    /// The company data holds an unmatched 250.40 spend money line on account 1 (2 Nov), invoice INV-1001 (600, Bayside
    /// Bakery), bill B-2001 (180.35, Pacific Paper Co) and a 320 transfer from account 1 (8 Nov); Ada Okafor is a customer.
    /// </summary>
    public class MatchingTests
    {
        private const string Service = "IMatchTransactionsService";
        /// <summary>
        /// Import takes an account id and a CSV text that starts with Header.
        /// </summary>
        private const string Import = "VALNEVIK.Huxley.API.Services.BankFeeds.Education.IBankFeedImportService";
        /// <summary>
        /// Every imported row follows this column order: an ISO date, a positive amount, and the
        /// side carried by IsCredit.
        /// </summary>
        private const string Header = "Date,Amount,IsCredit,Description\n";

        /// <summary>
        /// Builds the shared scenario. Account 1 gets a 250.40 debit, a 440 credit naming INV-1001,
        /// a 180.35 debit, a 1200 rent debit and a 500 transfer debit. Account 2 gets a 500 credit
        /// dated a day after that transfer debit. A spending rule named Rent with the condition
        /// "rent" allocates 100 percent to account 10, and the assertions expect it as rule 1.
        /// </summary>
        private static TestHost HostWithLines()
        {
            var host = new TestHost();
            host.Send(Import, "Import", 1, Header + "2026-11-02,250.40,False,EFTPOS Harbour Hardware\n2026-11-03,440.00,True,Payment INV-1001 thanks\n"
                + "2026-11-04,180.35,False,Direct debit 88213\n2026-11-05,1200.00,False,Rent November\n2026-11-06,500.00,False,Online transfer to savings");
            host.Send(Import, "Import", 2, Header + "2026-11-07,500.00,True,Online transfer from cheque");
            host.Send("IBankFeedRuleService", "SaveChanges", RuleTests.Rule("Rent", "rent", (10, 100m, null)));
            return host;
        }

        /// <summary>
        /// Builds a filter for account 1. The view is the SelectedTransactionType name, and
        /// allocatable asks for the invoice and bill allocation list. Dates left null still let
        /// every imported line through, as the undated tests show.
        /// </summary>
        private static JObject Filter(string view, bool allocatable = false, string startDate = null, string endDate = null)
        {
            return new JObject { ["AccountId"] = 1, ["SelectedTransactionType"] = view, ["GetAllocatableBusinessEvents"] = allocatable, ["StartDate"] = startDate, ["EndDate"] = endDate };
        }

        /// <summary>
        /// ToDictionary throws on a repeated description, so this is only called where every
        /// imported description is distinct.
        /// </summary>
        private static Dictionary<string, int> Ids(TestHost host)
        {
            using (var context = host.Context())
            {
                return context.Fetch<BankFeedTransactionEntity>().ToDictionary(t => t.Description, t => t.Id);
            }
        }

        /// <summary>
        /// Materializes the pairs in the service's order, so Assert.Equal fails on an extra,
        /// missing or reordered match.
        /// </summary>
        private static IEnumerable<(int, int)> Pairs(JToken items, string first, string second)
        {
            return items.Select(item => ((int)item[first], (int)item[second])).ToList();
        }

        /// <summary>
        /// Sets a status straight in the database, without going through the approval flow, to put
        /// a line into another view.
        /// </summary>
        private static void SetStatus(InMemoryDatabase database, int id, FeedTransactionStatus status)
        {
            var transaction = database.Find<BankFeedTransactionEntity>(id);
            transaction.FeedTransactionStatus = status;
            database.Save(transaction);
        }

        [Fact]
        public void TheMatchViewNamesTheBankLineOfEveryKindOfMatch()
        {
            var host = HostWithLines();
            var ids = Ids(host);

            // With allocatable set, one Match call fills four lists: journal line matches, rule
            // proposals, invoice and bill allocations, and transfer pairs.
            var result = host.Send(Service, "GetMatchTransactions", Filter("Match", true));

            // Only the 250.40 debit matches, pairing with the 250.40 spend money journal line.
            Assert.Equal(new[] { (ids["EFTPOS Harbour Hardware"], 701) }, Pairs(result["MatchBankTransactionsWithJournalLines"], "BankFeedTransactionId", "JournalLineId"));
            Assert.Equal(new[] { (ids["Rent November"], 1) }, Pairs(result["MatchBankTransactionsProposedFromRule"], "BankFeedTransactionId", "BankFeedRuleId"));
            var allocations = result["MatchBankTransactionsWithAllocatableBusinessEvents"];
            // The 440 credit naming INV-1001 is allocated its own 440 against the 600 invoice. The
            // 180.35 debit, whose description names no bill, still gets bill 702.
            Assert.Equal(new[] { (ids["Payment INV-1001 thanks"], 701), (ids["Direct debit 88213"], 702) }, Pairs(allocations, "BankFeedTransactionId", "BusinessEventId"));
            Assert.Equal(new[] { 440.00m, 180.35m }, allocations.Select(a => (decimal)a["AmountToAllocate"]));
            // The 500 debit on account 1 and the 500 credit on account 2 form the one transfer;
            // the 500 debit is not paired with the 320 transfer event.
            Assert.Equal(new[] { (ids["Online transfer to savings"], ids["Online transfer from cheque"]) },
                Pairs(result["MatchMultiBankTransactionsToCreateTransfer"], "FromBankFeedTransactionId", "ToBankFeedTransactionId"));
        }

        [Fact]
        public void AutoMatchKeepsToTheFilterDates()
        {
            var host = HostWithLines();
            var ids = Ids(host);

            // The short range ends the day before the transfer debit, so four account 1 lines fall
            // inside it and no transfer pair can form; the whole month brings the pair back.
            var firstDays = host.Send(Service, "GetAutoMatchTransactions", Filter("Match", false, "2026-11-01", "2026-11-05"));
            var wholeMonth = host.Send(Service, "GetAutoMatchTransactions", Filter("Match", false, "2026-11-01", "2026-11-30"));

            Assert.Equal(4, firstDays["BankTransactionLines"].Count());
            Assert.Equal(new[] { (ids["EFTPOS Harbour Hardware"], 701) }, Pairs(firstDays["MatchBankTransactionsWithJournalLines"], "BankFeedTransactionId", "JournalLineId"));
            Assert.Equal(new[] { (ids["Rent November"], 1) }, Pairs(firstDays["MatchBankTransactionsProposedFromRule"], "BankFeedTransactionId", "BankFeedRuleId"));
            Assert.Empty(firstDays["MatchMultiBankTransactionsToCreateTransfer"]);
            Assert.Equal(ids["Online transfer to savings"], (int)wholeMonth["MatchMultiBankTransactionsToCreateTransfer"].Single()["FromBankFeedTransactionId"]);
        }

        [Fact]
        public void TheRecordViewListsApprovedLinksTheExchangeViewItsLinesAndAFilterNeedsAnAccount()
        {
            var host = HostWithLines();
            var ids = Ids(host);
            // Nothing is approved yet, so the Record view starts empty.
            Assert.Empty(host.Send(Service, "GetMatchTransactions", Filter("Record"))["ApprovedBankFeedJournalLines"]);

            var database = host.CompanyFile.Connection.Database;
            host.Send(ApprovalTests.Service, "ApproveTransaction", 1, new[] { new { BankFeedTransactionId = ids["EFTPOS Harbour Hardware"], JournalLineId = 701, MatchingType = BankFeedMatchingType.Match } });
            // Each view lists only lines in its own status, so after this the Exchange view holds
            // just the rent line.
            SetStatus(database, ids["Rent November"], FeedTransactionStatus.Exchange);

            var record = host.Send(Service, "GetMatchTransactions", Filter("Record"));
            Assert.Equal(250.40m, (decimal)record["ApprovedBankFeedJournalLines"].Single()["JournalLine"]["Amount"]);
            Assert.Equal(701, (int)record["JournalLines"].Single()["Id"]);
            Assert.Equal(ids["EFTPOS Harbour Hardware"], (int)record["BankTransactionLines"].Single()["BankFeedTransactionId"]);
            Assert.Equal(ids["Rent November"], (int)host.Send(Service, "GetMatchTransactions", Filter("Exchange"))["BankTransactionLines"].Single()["BankFeedTransactionId"]);

            // Without an AccountId the service fails with ArgumentOutOfRangeException. host.Send
            // returns this as an object whose type field names the exception, rather than
            // throwing.
            var error = host.Send(Service, "GetMatchTransactions", new JObject { ["SelectedTransactionType"] = "Match" });
            Assert.Equal(typeof(ArgumentOutOfRangeException).FullName, (string)error["type"]);
        }

        [Fact]
        public void RulesProposeTheLinesTheirConditionsMatch()
        {
            var host = HostWithLines();
            var ids = Ids(host);

            // This form works on stored lines: account 1 and the rule ids to try, here only the
            // Rent rule.
            var stored = host.Send(Service, "GetProposedTransactionsBasedOnRules", 1, new[] { 1 });
            // This form works on lines passed in, which need not be stored, so ids 50 and 51 are
            // arbitrary. The upper-case RENT debit is expected to be proposed, so the Contains
            // check ignores case. The credit is not proposed even though its description contains
            // "rent", so this spending rule leaves credit lines alone.
            var given = host.Send(Service, "GetProposedMatchingTransactions", 1, new JArray(
                new JObject { ["BankFeedTransactionId"] = 50, ["AccountId"] = 1, ["Date"] = "2026-12-01", ["Amount"] = 900, ["IsCredit"] = false, ["Description"] = "RENT Dec", ["DescriptionDisplay"] = "RENT Dec" },
                new JObject { ["BankFeedTransactionId"] = 51, ["AccountId"] = 1, ["Date"] = "2026-12-01", ["Amount"] = 900, ["IsCredit"] = true, ["Description"] = "Rent refund", ["DescriptionDisplay"] = "Rent refund" }));

            Assert.Equal(new[] { (ids["Rent November"], 1) }, Pairs(stored, "BankFeedTransactionId", "BankFeedRuleId"));
            Assert.Equal(new[] { (50, 1) }, Pairs(given, "BankFeedTransactionId", "BankFeedRuleId"));
        }

        [Fact]
        public void ABankLineIsPairedWithTheTransferEventOfItsAmountAndSide()
        {
            var host = new TestHost();
            // Both lines are 320 but on opposite sides. Only the debit pairs with event 704, the
            // 320 transfer out of account 1 in the company data.
            host.Send(Import, "Import", 1, Header + "2026-11-09,320.00,False,TFR to savings\n2026-11-10,320.00,True,Deposit");

            var pairs = host.Send(Service, "GetMatchBankFeedTransactionsWithTransferEvents", new JObject { ["AccountId"] = 1, ["StartDate"] = "2026-11-01", ["EndDate"] = "2026-11-30" });

            Assert.Equal(new[] { (Ids(host)["TFR to savings"], 704) }, Pairs(pairs, "BankFeedTransactionId", "BusinessEventId"));
        }

        /// <summary>
        /// A credit seven days after the debit pairs and one eight days after does not. A credit
        /// dated the day before the debit does not pair either, so the window runs forward from the
        /// debit only.
        /// </summary>
        [Theory]
        [InlineData("2026-11-13", true)]
        [InlineData("2026-11-14", false)]
        [InlineData("2026-11-05", false)]
        public void DebitAndCreditLinesOfTwoAccountsPairAsATransferWithinSevenDays(string creditDate, bool paired)
        {
            var host = new TestHost();
            host.Send(Import, "Import", 1, Header + "2026-11-06,500.00,False,Online transfer to savings");
            host.Send(Import, "Import", 2, Header + creditDate + ",500.00,True,Online transfer from cheque");

            var transfers = host.Send(Service, "GetMatchTransactions", Filter("Match"))["MatchMultiBankTransactionsToCreateTransfer"];

            Assert.Equal(paired ? 1 : 0, transfers.Count());
        }

        [Fact]
        public void ARuleWithOnlyBlankConditionsProposesTheLinesOfItsDirection()
        {
            var host = new TestHost();
            host.Send(Import, "Import", 1, Header + "2026-11-05,1200.00,False,Rent November\n2026-11-06,40.00,True,Refund");
            // A condition of a single space counts as blank, so the rule matches on direction
            // alone: the rent debit is proposed and the 40 credit is not.
            host.Send("IBankFeedRuleService", "SaveChanges", RuleTests.Rule("Anything", " ", (10, 100m, null)));

            var proposals = host.Send(Service, "GetMatchTransactions", Filter("Match"))["MatchBankTransactionsProposedFromRule"];

            Assert.Equal(new[] { Ids(host)["Rent November"] }, proposals.Select(p => (int)p["BankFeedTransactionId"]));
        }

        /// <summary>
        /// Each events case lists Type:EventId:CardId:Balance entries separated by |. Each expected
        /// value lists EventId:AmountToAllocate in returned order, and an empty string means
        /// nothing is allocated. The cases are a partial 300 against a 500 invoice, and a 300
        /// credit naming invoices of 100 and 200, each settled in full. Next, a credit with no
        /// invoice number is still allocated 200 against card 703's invoice, and a bill is found by
        /// amount. Finally, two equal bills leave the choice open, so neither is taken.
        /// </summary>
        [Theory]
        [InlineData("CustomerInvoice:INV-7:701:500", "300.00,True,Paid INV-7", "INV-7:300")]
        [InlineData("CustomerInvoice:INV-8:701:100|CustomerInvoice:INV-9:701:200", "300.00,True,INV-8 and INV-9", "INV-8:100|INV-9:200")]
        [InlineData("CustomerInvoice:INV-10:703:500", "200.00,True,Deposit from Okafor", "INV-10:200")]
        [InlineData("SupplierBill:B-11:702:75.50", "75.50,False,Direct debit 4471", "B-11:75.5")]
        [InlineData("SupplierBill:B-12:702:75.50|SupplierBill:B-13:702:75.50", "75.50,False,Direct debit 4471", "")]
        public void AnOpenInvoiceOrBillIsAllocatedTheBankLineARuleDecides(string events, string row, string expected)
        {
            var host = new TestHost();
            foreach (var item in events.Split('|').Select(e => e.Split(':')))
            {
                // TotalAmount and BalanceDue both equal the balance, so each event is open for its
                // whole amount, and it is dated before the bank line.
                var balance = decimal.Parse(item[3], CultureInfo.InvariantCulture);
                host.CompanyFile.Connection.Database.Save(new BusinessEventEntity
                {
                    EventOfType = Enum.Parse<BusinessEventOfType>(item[0]), EventId = item[1], CardId = int.Parse(item[2]),
                    DateOccurred = new DateTime(2026, 9, 1), TotalAmount = balance, BalanceDue = balance
                });
            }

            host.Send(Import, "Import", 1, Header + "2026-09-10," + row);
            var allocations = host.Send(Service, "GetMatchTransactions", Filter("Match", true))["MatchBankTransactionsWithAllocatableBusinessEvents"];

            // The returned amounts print with no trailing zeros under the invariant culture, hence
            // 300 and 75.5 in the expectations.
            Assert.Equal(expected, string.Join("|", allocations.Select(a => (string)a["BusinessEventDescription"] + ":" + ((decimal)a["AmountToAllocate"]).ToString(CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// Receipts on card 701 match only when the description names INV-12; on card 703 a
        /// description without the invoice number still matches. Spend money on card 703 matches
        /// with "Refund" before the name but not with the name alone. Transfers and cardless
        /// spending match on amount and side, but a journal dated a day before the bank line is not
        /// matched.
        /// </summary>
        [Theory]
        [InlineData("CustomerPayments", 701, "2026-09-05", "150.00,True,Receipt INV-12", true)]
        [InlineData("CustomerPayments", 703, "2026-09-05", "150.00,True,Receipt from Okafor", true)]
        [InlineData("CustomerPayments", 701, "2026-09-05", "150.00,True,Receipt 4471", false)]
        [InlineData("SpendMoney", 703, "2026-09-05", "60.00,False,Refund Okafor", true)]
        [InlineData("SpendMoney", 703, "2026-09-05", "60.00,False,Okafor", false)]
        [InlineData("TransferMoney", null, "2026-09-05", "320.00,False,TFR to savings", true)]
        [InlineData("SpendMoney", null, "2026-09-10", "99.90,False,Card purchase", true)]
        [InlineData("SpendMoney", null, "2026-09-09", "99.90,False,Card purchase", false)]
        public void AJournalLineIsMatchedToTheBankLineASubRuleDecides(string eventType, int? cardId, string journalDate, string row, bool matched)
        {
            var host = new TestHost();
            var database = host.CompanyFile.Connection.Database;
            // The invoice and the payment share cardId, and the payment settles the invoice
            // through SettledEventIds.
            var invoice = new BusinessEventEntity { EventOfType = BusinessEventOfType.CustomerInvoice, Status = BusinessEventStatus.Completed, EventId = "INV-12", CardId = cardId };
            database.Save(invoice);
            var payment = new BusinessEventEntity { EventOfType = Enum.Parse<BusinessEventOfType>(eventType), CardId = cardId, SettledEventIds = { invoice.Id } };
            database.Save(payment);
            var journalTransaction = new JournalTransactionEntity { BusinessEventId = payment.Id, DateOccurred = DateTime.Parse(journalDate, CultureInfo.InvariantCulture) };
            database.Save(journalTransaction);
            var fields = row.Split(',');
            // Money into the bank is a debit to the bank account, so the journal line's IsCredit
            // is the reverse of the row's.
            var journalLine = new JournalLineEntity { JournalTransactionId = journalTransaction.Id, AccountId = 1, Amount = decimal.Parse(fields[0], CultureInfo.InvariantCulture), IsCredit = !bool.Parse(fields[1]) };
            database.Save(journalLine);

            host.Send(Import, "Import", 1, Header + "2026-09-10," + row);
            var matches = host.Send(Service, "GetMatchTransactions", Filter("Match"))["MatchBankTransactionsWithJournalLines"];

            // Uses Contains rather than equality because other matches may also be listed; the
            // pair sought is this row's line with this journal line.
            Assert.Equal(matched, Pairs(matches, "BankFeedTransactionId", "JournalLineId").Contains((Ids(host)[fields[2]], journalLine.Id)));
        }

        /// <summary>
        /// Two spend money refunds on card 703, each settling INV-12, post journal lines of 20 and
        /// 40, which sum to 60. One 60 debit naming the invoice takes both lines, giving two pairs.
        /// Two identical 60 debits leave the choice open, and nothing is matched.
        /// </summary>
        [Theory]
        [InlineData(1, 2)]
        [InlineData(2, 0)]
        public void RefundLinesOfOneInvoiceAreMatchedWholeToTheOneRefundTheySumTo(int refunds, int matched)
        {
            var host = new TestHost();
            var database = host.CompanyFile.Connection.Database;
            var invoice = new BusinessEventEntity { EventOfType = BusinessEventOfType.CustomerInvoice, Status = BusinessEventStatus.Completed, EventId = "INV-12", CardId = 703 };
            database.Save(invoice);
            foreach (var amount in new[] { 20.00m, 40.00m })
            {
                var refund = new BusinessEventEntity { EventOfType = BusinessEventOfType.SpendMoney, CardId = 703, SettledEventIds = { invoice.Id } };
                database.Save(refund);
                var journalTransaction = new JournalTransactionEntity { BusinessEventId = refund.Id, DateOccurred = new DateTime(2026, 9, 5) };
                database.Save(journalTransaction);
                // A credit to the bank account is money leaving it, the same side as the False
                // rows imported below.
                database.Save(new JournalLineEntity { JournalTransactionId = journalTransaction.Id, AccountId = 1, Amount = amount, IsCredit = true });
            }

            // Enumerable.Repeat writes the same newline-ended row refunds times; Ids is not called
            // in this test because the rows share a description.
            host.Send(Import, "Import", 1, Header + string.Concat(Enumerable.Repeat("2026-09-10,60.00,False,Refund INV-12\n", refunds)));
            var matches = host.Send(Service, "GetMatchTransactions", Filter("Match"))["MatchBankTransactionsWithJournalLines"];

            Assert.Equal(matched, matches.Count());
        }
    }
}
