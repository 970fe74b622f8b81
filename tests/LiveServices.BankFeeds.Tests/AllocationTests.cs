/*
 * Tests that allocating, reallocating and approving statement transactions through the approval
 * service create or change the right spend money, receive money and invoice payment events in the
 * host's in-memory database. Helpers build the JSON requests as anonymous objects for account 1's
 * statement. The tests then read events, journal lines and bank feed links straight from the
 * database to check tax, amounts, links and matching type, and to check that a refused request
 * leaves them as they were.
 */
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using Xunit;
using static LiveServices.BankFeeds.Tests.ApprovalTests;

namespace LiveServices.BankFeeds.Tests
{
    public class AllocationTests
    {
        /// <summary>
        /// An allocation of a transaction of account 1's statement to (account, tax code, tax-inclusive amount) lines.
        /// </summary>
        internal static object Allocation(int transactionId, string businessEventType, params (int AccountId, int TaxCodeId, decimal Amount)[] lines)
        {
            // Journal lines are projected to anonymous objects because Json.NET writes value
            // tuples as Item1, Item2 and Item3; the projection keeps the tuple's element names as
            // property names. The matching type starts as CreateBusinessEvent, which the
            // reallocation tests overwrite.
            return new
            {
                BankFeedTransactionId = transactionId,
                BankAccountId = 1,
                MatchingType = BankFeedMatchingType.CreateBusinessEvent,
                BusinessEventType = businessEventType,
                DateOccurred = "2026-11-02",
                Memo = "Allocated",
                JournalLines = lines.Select(line => new { line.AccountId, line.TaxCodeId, line.Amount }).ToArray()
            };
        }

        /// <summary>
        /// Pays invoice event 801 (event id INV-2001, card 801) from the given transaction of feed
        /// account 1; a null discount is sent as null, and with no adjustment Adjustments is an
        /// empty array rather than null.
        /// </summary>
        private static object Payment(int transactionId, decimal amount, decimal? discount = null, object adjustment = null)
        {
            return new
            {
                BankFeedTransactionId = transactionId,
                BankFeedAccountId = 1,
                PaymentInfo = new
                {
                    BusinessEventType = "PaySalesPrepayment",
                    DateOccurred = "2026-11-03",
                    PaymentTransactions = new[] { new { Id = 801, EventId = "INV-2001", CardId = 801, Amount = amount, DiscountAmount = discount, MatchingType = "CreateBusinessEvent" } }
                },
                Adjustments = adjustment == null ? new object[0] : new[] { adjustment }
            };
        }

        /// <summary>
        /// A single 5.00 adjustment to account 11 with the given tax code, so a 60.00 receipt
        /// covers the 55.00 invoice plus the adjustment.
        /// </summary>
        private static object Adjustment(string businessEventType, int taxCodeId)
        {
            return new { BusinessEventType = businessEventType, AccountId = 1, DateOccurred = "2026-11-03", Lines = new[] { new { AccountId = 11, Amount = 5.00m, TaxCodeId = taxCodeId } } };
        }

        /// <summary>
        /// Reads the invoice balance straight from the in-memory database, bypassing the services;
        /// it starts at 55.00 in these tests.
        /// </summary>
        private static decimal InvoiceBalance(TestHost host)
        {
            return host.CompanyFile.Connection.Database.Find<BusinessEventEntity>(801).BalanceDue;
        }

        /// <summary>
        /// Links the event to business event 802, as the engine does a spend or receive money made from another.
        /// </summary>
        private static void Connect(InMemoryDatabase database, int eventId, string businessEventType)
        {
            // Any type other than SpendMoney is handled as receive money.
            if (businessEventType == "SpendMoney")
            {
                var spendMoney = database.Find<CashPaymentEvent>(eventId);
                spendMoney.ConnectedBusinessEventId = 802;
                database.Save(spendMoney);
            }
            else
            {
                var receiveMoney = database.Find<CashReceiptEvent>(eventId);
                receiveMoney.ConnectedBusinessEventId = 802;
                database.Save(receiveMoney);
            }
        }

        [Fact]
        public void AllocatingADebitCreatesATaxedSpendMoneyAndApprovesTheTransactionAgainstItsBankLine()
        {
            var host = Imported();

            // One 110.00 line on account 64 with tax code 60, the amount including tax.
            var response = host.Send(Service, "AllocateBankTransaction", Allocation(1, "SpendMoney", (64, 60, 110.00m)));

            Assert.Equal(("Motor Vehicle Expenses", "GST", 64), ((string)response["AllocateOrMatch"], (string)response["TaxCode"], (int)response["AccountId"]));
            var spendMoney = host.CompanyFile.Connection.Database.Find<CashPaymentEvent>((int)response["BusinessEventId"]);
            Assert.Equal((string)response["EventIdentifier"], spendMoney.EventId);
            // Worked tax: 110.00 including GST gives 110.00 / 11 = 10.00.
            Assert.Equal(10.00m, spendMoney.Lines.Cast<CashPaymentEventLine>().Single().TaxAmount);
            var bankLine = host.CompanyFile.Connection.Database.Find<JournalLineEntity>((int)response["JournalLineId"]);
            // The bank side is a 110.00 credit on account 1, already cleared by the approval.
            Assert.Equal((1, true, 110.00m, true), (bankLine.AccountId, bankLine.IsCredit, bankLine.Amount.Value, bankLine.Cleared));
            Assert.Equal(FeedTransactionStatus.Approved, Status(host, 1));
        }

        [Theory]
        [InlineData(1, "SpendMoney", 110.00, 6.00)]
        [InlineData(2, "ReceiveMoney", 55.00, 3.00)]
        public void ReallocatingReplacesTheLinesAndTheirTaxAndKeepsTheApproval(int transactionId, string businessEventType, decimal amount, decimal splitTax)
        {
            var host = Imported();
            var allocated = host.Send(Service, "AllocateBankTransaction", Allocation(transactionId, businessEventType, (64, 60, amount)));
            var eventId = (int)allocated["BusinessEventId"];
            var database = host.CompanyFile.Connection.Database;
            // The event is linked to 802 before reallocating, so the test can check that the link
            // survives.
            Connect(database, eventId, businessEventType);
            // Splits 60/40 across account 64 with tax code 60 and account 10 with tax code 61; for
            // the 110.00 debit that is 66.00 with 6.00 tax and 44.00 with none, and for the 55.00
            // receipt 33.00 with 3.00 tax.
            var reallocation = JObject.FromObject(Allocation(transactionId, businessEventType, (64, 60, amount * 0.6m), (10, 61, amount * 0.4m)));
            // The matching type is changed so the test can see the stored link take the request's
            // new value.
            reallocation["MatchingType"] = "AutoCreateEventMatching";

            var response = host.Send(Service, "ReallocateBankTransaction", reallocation, eventId, true);

            // The bank journal line keeps its id, so the approval stays on the same line.
            Assert.Equal(("Split across accounts", (int)allocated["JournalLineId"]), ((string)response["AllocateOrMatch"], (int)response["JournalLineId"]));
            var taxes = businessEventType == "SpendMoney"
                ? database.Find<CashPaymentEvent>(eventId).Lines.Cast<CashPaymentEventLine>().Select(line => line.TaxAmount)
                : database.Find<CashReceiptEvent>(eventId).Lines.Cast<CashReceiptEventLine>().Select(line => line.TaxAmount);
            Assert.Equal(new[] { splitTax, 0m }, taxes);
            Assert.Equal(802, businessEventType == "SpendMoney" ? database.Find<CashPaymentEvent>(eventId).ConnectedBusinessEventId : database.Find<CashReceiptEvent>(eventId).ConnectedBusinessEventId);
            var journalId = database.Find<JournalLineEntity>((int)response["JournalLineId"]).JournalTransactionId;
            // The journal holds the bank line for the full amount first, then the two split lines
            // in request order.
            Assert.Equal(new[] { amount, amount * 0.6m, amount * 0.4m }, database.Rows<JournalLineEntity>().Where(line => line.JournalTransactionId == journalId).Select(line => line.Amount.Value));
            Assert.Equal((int)BankFeedMatchingType.AutoCreateEventMatching, database.Rows<BankFeedJournalLineEntity>().Single().MatchingType);
        }

        [Theory]
        [InlineData("ReceiveMoney", 801, 11, 61, "NotImplemented")]
        [InlineData("ReceiveMoney", 0, 11, 99, "TaxCodeNotFound")]
        [InlineData("ReceiveMoney", 0, 11, 62, "TaxCodeNotValidType")]
        [InlineData("SpendMoney", 0, 11, 99, "CashTransactionWrongTaxCode")]
        [InlineData("SpendMoney", 0, 99, 61, "ObjectDoesntExist")]
        public void ReallocatingRefusesAnEventOfAnotherKindABadTaxCodeOrTheEnginesRefusalAndKeepsTheEventAndMatchingType(string businessEventType, int businessEventId, int accountId, int taxCodeId, string code)
        {
            var host = Imported();
            var (transactionId, amount) = businessEventType == "SpendMoney" ? (1, 110.00m) : (2, 55.00m);
            // The first allocation uses account 63, the value checked after the refusal.
            var allocated = (int)host.Send(Service, "AllocateBankTransaction", Allocation(transactionId, businessEventType, (63, 60, amount)))["BusinessEventId"];
            var reallocation = JObject.FromObject(Allocation(transactionId, businessEventType, (accountId, taxCodeId, amount)));
            reallocation["MatchingType"] = "AutoCreateEventMatching";

            // A zero event id stands for the event just allocated; 801 is the invoice, an event of
            // another kind.
            var response = host.Send(Service, "ReallocateBankTransaction", reallocation, businessEventId == 0 ? allocated : businessEventId, true);

            // Refusals come in two shapes, an Error object or a list of validation results, so the
            // code is read from whichever is present; tax code 99 gives TaxCodeNotFound on a
            // receive money but CashTransactionWrongTaxCode on a spend money.
            Assert.Equal(code, (string)(response["Error"] ?? response["validationResults"][0])["Code"]);
            var database = host.CompanyFile.Connection.Database;
            // The event's single line still uses account 63 and the link keeps
            // CreateBusinessEvent, so nothing of the refused request was stored.
            Assert.Equal(63, businessEventType == "SpendMoney" ? database.Find<CashPaymentEvent>(allocated).Lines.Single().AccountId : database.Find<CashReceiptEvent>(allocated).Lines.Single().AccountId);
            Assert.Equal((int)BankFeedMatchingType.CreateBusinessEvent, database.Rows<BankFeedJournalLineEntity>().Single().MatchingType);
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("AdjustInvoice", false)]
        [InlineData(null, true)]
        public void ApprovingWithAnInvoicePaymentAndAdjustmentsPaysTheInvoiceAndApprovesEveryEvent(string adjustmentType, bool matchedToAJournalWithoutEvent)
        {
            // The 55.00 receipt names invoice INV-2001 and pays it alone; the 60.00 receipt pays
            // it with a 5.00 adjustment.
            var host = Imported("2026-11-03,55.00,True,INV-2001 Harbour Cafe\n2026-11-03,60.00,True,Harbour Cafe");
            var transactionId = adjustmentType == null ? 1 : 2;
            // In the third case transaction 1 is first matched to a new 55.00 general journal line
            // that has no business event, and the payment then has to take that match's place.
            if (matchedToAJournalWithoutEvent)
            {
                var database = host.CompanyFile.Connection.Database;
                var journal = new JournalTransactionEntity { DateOccurred = new System.DateTime(2026, 11, 3), JournalType = SourceJournalType.GeneralJournal };
                database.Save(journal);
                var journalLine = new JournalLineEntity { JournalTransactionId = journal.Id, AccountId = 1, IsCredit = false, Amount = 55.00m };
                database.Save(journalLine);
                host.Send(Service, "ApproveTransaction", 1, new[] { new { BankFeedTransactionId = transactionId, JournalLineId = journalLine.Id, MatchingType = BankFeedMatchingType.Match } });
            }

            var response = host.Send(Service, "ApproveBankTransaction", Payment(transactionId, 55.00m, adjustment: adjustmentType == null ? null : Adjustment(adjustmentType, 61)));

            // Success shows as an Error property holding JSON null, not as a missing property.
            Assert.Equal(JTokenType.Null, response["Error"].Type);
            var lines = response["JournalLines"];
            Assert.Equal(adjustmentType == null ? 1 : 2, lines.Count());
            Assert.Equal(0m, InvoiceBalance(host));
            var links = host.CompanyFile.Connection.Database.Rows<BankFeedJournalLineEntity>();
            // The stored links are exactly the response's journal lines, in order, so the earlier
            // match to the bare journal line is gone.
            Assert.Equal(lines.Select(line => (int)line["JournalLineId"]), links.Select(link => link.JournalLineId));
            Assert.Equal(FeedTransactionStatus.Approved, Status(host, transactionId));
        }

        [Theory]
        [InlineData("PaySalesPrepayment", "AdjustBill", 99, "TaxCodeNotFound")]
        [InlineData("PaySalesPrepayment", "CashPayment", 61, "UnknownValidationError")]
        [InlineData("CashReceipt", null, 0, "UnknownValidationError")]
        public void ApprovingRefusesAnInvalidPaymentOrAdjustmentOrAFailingStepAndKeepsNothing(string paymentType, string adjustmentType, int taxCodeId, string code)
        {
            var host = Imported("2026-11-03,60.00,True,Harbour Cafe");
            // A JObject is used so the payment type can be swapped; the 60.00 receipt is paid as
            // 55.00 plus any adjustment.
            var request = JObject.FromObject(Payment(1, 55.00m, adjustment: adjustmentType == null ? null : Adjustment(adjustmentType, taxCodeId)));
            request["PaymentInfo"]["BusinessEventType"] = paymentType;
            // Counted before the request, so the check can show that no event was added.
            var businessEvents = host.CompanyFile.Connection.Database.Rows<BusinessEventEntity>().Count;

            var response = host.Send(Service, "ApproveBankTransaction", request);

            Assert.Equal(code, (string)response["Error"]["Code"]);
            // Each refusal leaves the invoice at 55.00, the event count unchanged and the
            // transaction New, so a failure in any step keeps nothing.
            Assert.Equal(55.00m, InvoiceBalance(host));
            Assert.Equal(businessEvents, host.CompanyFile.Connection.Database.Rows<BusinessEventEntity>().Count);
            Assert.Equal(FeedTransactionStatus.New, Status(host, 1));
        }

        [Theory]
        [InlineData(50.00, 5.00, 0.00)]
        [InlineData(49.00, 5.00, 6.00)]
        [InlineData(50.00, 0.00, 5.00)]
        public void APaymentTakesItsDiscountOnlyWhenItSettlesTheBalanceWithinTheDiscount(decimal paid, decimal discount, decimal balance)
        {
            // The amount is written with the invariant culture, so the decimal point does not
            // depend on the machine's settings.
            var host = Imported("2026-11-03," + paid.ToString(CultureInfo.InvariantCulture) + ",True,INV-2001 Harbour Cafe");

            // Worked cases on the 55.00 invoice: 50.00 plus a 5.00 discount settles it to 0; 49.00
            // plus 5.00 falls short, so no discount is taken and 6.00 remains; 50.00 with no
            // discount leaves 5.00.
            Assert.Equal(JTokenType.Null, host.Send(Service, "ApproveBankTransaction", Payment(1, paid, discount))["Error"].Type);

            Assert.Equal(balance, InvoiceBalance(host));
        }
    }
}
