/*
 * Emits analytics events when bank feed transactions are approved, hidden, unhidden or unapproved,
 * and emits data platform telemetry for automatch approvals. Each emit method builds an
 * EmitBankFeedEventHelper for the company file, walks the given transactions or journal lines,
 * creates an event through TransactionEventFactory and passes it to TryEmitBankFeedEvent. Whether
 * a bank feed rule was applied comes from the approve line's BankFeedRuleId or from the
 * BFCreationRuleId of the business event behind a journal line. In the approve and unapprove
 * paths, a failure on one item is logged and the loop continues with the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{

    public partial class BankFeedsService : VALNEVIK.Huxley.Services.Core.Service, ISAPIBankFeedsService
    {
        /// <summary>
        /// Holds validation results together with the bank feed journal lines they relate to. Both
        /// lists are created in the constructor and the setters are private, so a new instance
        /// starts with two empty, non-null lists.
        /// </summary>
        private class ApproveTransactionValidationResult
        {
            public ApproveTransactionValidationResult()
            {
                ValidationResults = new List<IValidationResult>();
                BankFeedJournalLine = new List<IBankFeedJournalLine>();
            }

            public IList<IValidationResult> ValidationResults { get; private set; }

            public IList<IBankFeedJournalLine> BankFeedJournalLine { get; private set; }
        }

        /// <summary>
        /// Static logger shared by every instance of the service and passed into each helper
        /// created below.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private static readonly int CommandCenterWindowId = 0;
        private static readonly int EnterSalesWindowId = 26;
        private static readonly int SettleReturnsAndDebitsWindowId = 33;
        private static readonly int MatchBankFeedTransactionsWindowId = 251;
        private static readonly string TransactionsAutoIncrement = "Auto #";
        private static readonly string SplitAccountsAllocationText = "Split across accounts";
        private static readonly string GroupWithElectronicPaymentsPropertyKey = "GroupWithElectronicPayments";

        #region BankFeed Approve : Platform Analytics Events
        /// <summary>
        /// Emits Transaction Approved event for each approved bank feed transaction.
        /// </summary>
        private void EmitBankFeedApproveEvents(ISAPICompanyFile companyFile, IEnumerable<ISAPIBankFeedTransaction> bankFeedTransactions, IEnumerable<IBankFeedApproveJournalLine> approved)
        {
            // Only null is rejected here; an empty sequence just runs the loop zero times.
            // companyFile is dereferenced for the log message, so it must be non-null on this
            // path.
            if (bankFeedTransactions == null)
            {
                _logger.Information("bankFeedTransactions is empty. Skipping event for company file " + companyFile.Licence.DataFileGuid.ToString() + ".");
                return;
            }
            var helper = new EmitBankFeedEventHelper(companyFile, _logger);
            foreach (var bankFeedTransaction in bankFeedTransactions)
            {
                try
                {
                    // A date equal to DateTime.MinValue, which is the default for DateTime, is
                    // treated as missing, and that transaction gets no event.
                    if (bankFeedTransaction.Date == DateTime.MinValue)
                    {
                        _logger.Information("Date not available for bankFeedTransaction " + bankFeedTransaction + ".");
                        continue;
                    }

                    // Single needs exactly one approve line per transaction id. Zero or several
                    // matches throw InvalidOperationException, which the catch below logs, so that
                    // transaction emits nothing.
                    var ruleApplied = approved.Single(t => t.BankFeedTransactionId == bankFeedTransaction.Id).BankFeedRuleId.HasValue;
                    if (!ruleApplied)
                    {
                        // Used only when the approve line has no rule id. Single throws if no line
                        // for this transaction has a BusinessEventId, so such a transaction is
                        // logged as an error instead of emitting with ruleApplied false.
                        var businessEventLine = approved.Single(t => t.BankFeedTransactionId == bankFeedTransaction.Id && t.BusinessEventId.HasValue);
                        if (businessEventLine.BusinessEventId.HasValue)
                        {
                            // The rule counts as applied when the transfer business event carries
                            // a creation rule id.
                            ruleApplied = GetRuleAppliedFromBusinessEvent(businessEventLine.BusinessEventId.Value).HasValue;
                        }
                    }
                    // GetValueOrDefault yields Guid.Empty when the licence has no data file guid,
                    // so the event is still built.
                    var eventResult = TransactionEventFactory.CreateTransactionApproveEvent(companyFile.Licence.DataFileGuid.GetValueOrDefault(), bankFeedTransaction.Date, ruleApplied);
                    helper.TryEmitBankFeedEvent(eventResult);
                }
                catch (Exception ex)
                {
                    // Catching per transaction keeps one failing transaction from stopping events
                    // for the rest.
                    _logger.ErrorException(string.Format("Error occurred trying to emit event for companyfile {0} and line {1}.", companyFile.Licence.DataFileGuid, bankFeedTransaction), ex);
                }
            }
        }
        #endregion

        #region BankFeed Hide Unhide : Platform Analytics Events
        /// <summary>
        /// Shared body for hide and unhide. eventBuilder receives the data file guid and the
        /// transaction date and returns the event to emit.
        /// </summary>
        private void EmitBankFeedHideUnhideEvents(ISAPICompanyFile companyFile, IEnumerable<ISAPIBankFeedTransaction> bankFeedTransactions, Func<Guid, DateTime, IEvent<BankfeedEventPayload>> eventBuilder)
        {
            if (bankFeedTransactions == null)
            {
                _logger.Information("bankFeedTransactions is empty. Skipping hide/unhide event for company file " + companyFile.Licence.DataFileGuid.ToString() + ".");
                return;
            }

            // The guid must have a value. Unlike the approve path, events here use Value directly
            // and never carry a defaulted guid.
            if (companyFile == null || companyFile.Licence == null || companyFile.Licence.DataFileGuid.HasValue == false)
            {
                _logger.Information("DataFileGuid is empty/ not present. Skipping hide/unhide event for company file .");
                return;
            }
            var dataFileGuid = companyFile.Licence.DataFileGuid.Value;
            var helper = new EmitBankFeedEventHelper(companyFile, _logger);
            foreach (var bankFeedTransaction in bankFeedTransactions)
            {
                // This loop has no date check and no try/catch, so any exception from eventBuilder
                // or the helper leaves the method and the remaining transactions are not
                // processed.
                var date = bankFeedTransaction.Date;
                var eventResult = eventBuilder(dataFileGuid, date);
                helper.TryEmitBankFeedEvent(eventResult);
            }
        }
        /// <summary>
        /// Passes the factory's unhide method as the builder, through a method group conversion.
        /// </summary>
        private void EmitBankFeedUnHideEvents(ISAPICompanyFile companyFile, IEnumerable<ISAPIBankFeedTransaction> bankFeedTransactions)
        {
            EmitBankFeedHideUnhideEvents(companyFile, bankFeedTransactions, TransactionEventFactory.CreateTransactionUnHideEvent);
        }

        /// <summary>
        /// Passes the factory's hide method as the builder.
        /// </summary>
        private void EmitBankFeedHideEvents(ISAPICompanyFile companyFile, IEnumerable<ISAPIBankFeedTransaction> bankFeedTransactions)
        {
            EmitBankFeedHideUnhideEvents(companyFile, bankFeedTransactions, TransactionEventFactory.CreateTransactionHideEvent);
        }
        #endregion

        #region BankFeed Unapprove : Platform Analytics Events
        /// <summary>
        /// Walks journal lines, not transactions. isForDeleteImports reads the rule id from the
        /// loaded entity graph instead of looking up the business event through the service.
        /// </summary>
        private void EmitBankFeedUnapproveEvents(ISAPICompanyFile companyFile, IEnumerable<IBankFeedJournalLine> bankFeedJournalLines, IEnumerable<ISAPIBankFeedTransaction> bankFeedTransactions, bool isForDeleteImports = false)
        {
            if (bankFeedJournalLines == null)
            {
                _logger.Information("bankfeedJournalLines is empty. Skipping unapprove event for company file " + companyFile.Licence.DataFileGuid.ToString() + ".");
                return;
            }
            if (bankFeedTransactions == null)
            {
                _logger.Information("bankFeedTransactions is empty. Skipping unapprove event for company file " + companyFile.Licence.DataFileGuid.ToString() + ".");
                return;
            }
            var helper = new EmitBankFeedEventHelper(companyFile, _logger);
            // Materialised once so that the Where below does not re-enumerate the caller's
            // sequence for every journal line.
            var allBankFeedTransactions = bankFeedTransactions.ToList();
            foreach (var bankFeedJournalLine in bankFeedJournalLines)
            {
                try
                {
                    // A line whose journal has no parent, or whose parent has no business event
                    // id, is logged and skipped.
                    var businessEventId = GetBusinessEventId(bankFeedJournalLine);
                    if (!businessEventId.HasValue)
                    {
                        _logger.Information("businessEvent is not available for bankFeedJournalLine " + bankFeedJournalLine.JournalLineId.ToString() + ".");
                        continue;
                    }

                    var ruleApplied = false;
                    if (isForDeleteImports)
                    {
                        ruleApplied = GetRuleAppliedFromBusinessEventByJournalLineEntity(bankFeedJournalLine).HasValue;
                    }
                    else
                    {
                        ruleApplied = GetRuleAppliedFromBusinessEvent(businessEventId.Value).HasValue;
                    }

                    // Each journal line emits one event for its own transaction, with that line's
                    // ruleApplied value.
                    foreach (var bankFeedTransaction in allBankFeedTransactions.Where(t => t.Id == bankFeedJournalLine.BankFeedTransactionId))
                    {
                        var date = bankFeedTransaction.Date;
                        // A journal line whose BankFeedTransactionId matches no transaction in the
                        // list emits nothing.
                        var eventResult = TransactionEventFactory.CreateTransactionUnapproveEvent(companyFile.Licence.DataFileGuid.GetValueOrDefault(), date, ruleApplied);
                        helper.TryEmitBankFeedEvent(eventResult);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions here include ones rethrown by
                    // GetRuleAppliedFromBusinessEventByJournalLineEntity, so that line is logged
                    // and skipped.
                    _logger.ErrorException(string.Format("Error occurred trying to emit unapprove event for companyfile {0} and line {1}.", companyFile.Licence.DataFileGuid, bankFeedJournalLine.JournalLineId), ex);
                }
            }
        }

        /// <summary>
        /// When the JournalLine navigation is not loaded, the line is fetched again by its journal
        /// line id. Null is returned if the journal line or its parent is still absent.
        /// </summary>
        private int? GetBusinessEventId(IBankFeedJournalLine bankFeedJournalLine)
        {
            if (bankFeedJournalLine.JournalLine == null)
            {
                bankFeedJournalLine = GetBankFeedJournalLineByJournalLineId(bankFeedJournalLine.JournalLineId);
            }
            return bankFeedJournalLine.JournalLine == null || bankFeedJournalLine.JournalLine.JournalParent == null ? (int?)null : bankFeedJournalLine.JournalLine.JournalParent.BusinessEventId;
        }

        private IBankFeedJournalLine GetBankFeedJournalLineByJournalLineId(int journalLineId)
        {
            // Takes the first line found for the single id, or null if there is none.
            return GetBankFeedJournalLineByJournalLineIds(new[] { journalLineId }).FirstOrDefault();
        }

        /// <summary>
        /// Looks up the event as a transfer event. The null-conditional returns null when the
        /// service returns no event, which callers read as no rule applied.
        /// </summary>
        private int? GetRuleAppliedFromBusinessEvent(int businessEventId)
        {
            var businessEvent = _businessEventService.GetTransferEventById(businessEventId);
            return businessEvent?.BFCreationRuleId;
        }

        private int? GetRuleAppliedFromBusinessEventByJournalLineEntity(IBankFeedJournalLine bankFeedJournalLine)
        {
            if (bankFeedJournalLine.JournalLine == null)
            {
                bankFeedJournalLine = GetBankFeedJournalLineByJournalLineId(bankFeedJournalLine.JournalLineId);
            }
            // Same reload as in GetBusinessEventId. A missing journal or parent returns null,
            // which means no rule applied.
            if (bankFeedJournalLine.JournalLine == null || bankFeedJournalLine.JournalLine.JournalParent == null)
            {
                return null;
            }
            int? ruleAppliedFromBusinessEvent;
            try
            {
                // Casts the parent to JournalTransactionEntity and reads its loaded BusinessEvent.
                // A failed cast or a null BusinessEvent is logged and rethrown to the caller.
                ruleAppliedFromBusinessEvent = ((JournalTransactionEntity)bankFeedJournalLine.JournalLine.JournalParent).BusinessEvent.BfcreationRuleId;
            }
            catch (Exception)
            {
                _logger.Information("businessEvent entity is not available for bankFeedJournalLine " + bankFeedJournalLine.JournalLineId.ToString() + ".");
                throw;
            }
            return ruleAppliedFromBusinessEvent;
        }
        #endregion

        #region BankFeed Automatch : Data Platform Telemetry
        /// <summary>
        /// Emits trust telemetry when a BankFeed Automatch transaction is approved.
        /// </summary>
        private void EmitBankFeedsAutoMatchDataPlatformTelemetry(
            ISAPICompanyFile companyFile,
            IEnumerable<IBankFeedJournalLine> approvedJournalLines)
        {
            // Any exception from creating the helper or emitting telemetry is logged and
            // swallowed, so telemetry failures never reach the approve flow that called this.
            try
            {
                var helper = new BankFeedsAutoMatchDataPlatformTelemetryHelper(companyFile, _logger);
                helper.TryEmitAutoMatchTelemetry(approvedJournalLines);
            }
            catch (Exception ex)
            {
                _logger.ErrorException("BankFeedsAutoMatchDataPlatformTelemetry: unexpected error. Telemetry skipped.", ex);
            }
        }
        #endregion
    }
}
