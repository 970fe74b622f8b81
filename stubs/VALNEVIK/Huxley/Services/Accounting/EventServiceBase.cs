// Stand-in for the accounting engine's base of the services of one kind of business event.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.Services.Accounting
{
    /// <summary>
    /// An event is stored under the id of its business event header, and posts one journal transaction with a line for
    /// the bank and a line for each allocation.
    /// </summary>
    public abstract class EventServiceBase<T> : Service, IEventService<T> where T : class, IRow, IBaseTransferEvent
    {
        protected EventServiceBase(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected InMemoryDatabase Database => CompanyFile.Connection.Database;

        protected abstract BusinessEventOfType EventOfType { get; }
        protected abstract BusinessEventType HeaderType { get; }
        protected abstract SourceJournalType JournalType { get; }
        protected abstract bool BankIsCredit { get; }

        protected abstract int? BankAccountId(T item);
        protected abstract int? CardId(T item);

        /// <summary>
        /// Each line's account and the amount it moves.
        /// </summary>
        protected abstract IList<Tuple<int?, decimal>> Allocations(T item);

        /// <summary>
        /// A copy that shares no line or property collection with the item.
        /// </summary>
        protected abstract T Copy(T item);

        protected abstract void Negate(T item);

        /// <summary>
        /// What the event does to the balances of the invoices or bills it pays, once a sign.
        /// </summary>
        protected virtual void Settle(T item, int sign)
        {
        }

        protected virtual void NumberLines(T item)
        {
        }

        /// <summary>
        /// The invoices or bills a payment settles.
        /// </summary>
        protected virtual List<int> SettledEventIds(T item)
        {
            return new List<int>();
        }

        public T GetItemById(int id)
        {
            var item = Database.Find<T>(id);
            return item == null ? null : Copy(item);
        }

        public T GetReversal(T item)
        {
            var reversal = Copy(item);
            reversal.RowId = 0;
            reversal.EventId = null;
            Negate(reversal);
            return reversal;
        }

        public T InsertItem(T item)
        {
            var validationResults = Process(item);
            if (validationResults.Any(result => result.Severity == Severity.Error))
            {
                throw new HuxleyValidationException(validationResults);
            }

            return GetItemById(item.RowId);
        }

        /// <summary>
        /// Stores a new or changed event unless one of its lines names no account or it falls in a locked period; the item
        /// gets its id and event number.
        /// </summary>
        public IList<IValidationResult> Process(T item)
        {
            var validationResults = Allocations(item)
                .Where(allocation => Database.Find<AccountEntity>(allocation.Item1.GetValueOrDefault()) == null)
                .Select(allocation => (IValidationResult)new ValidationResult(ValidationCodes.ObjectDoesntExist, Severity.Error) { BusinessObject = item, PropertyName = "AccountId" })
                .ToList();
            var preferences = (IIntCompanyPreferences)Application.CreateService<ICompanyPreferencesService>(CompanyFile).GetPreferences();
            if (preferences.LockPeriods && item.DateOccurred < preferences.LockDate)
            {
                validationResults.Add(new ValidationResult(ValidationCodes.BankFeedsDateLocked, Severity.Error) { BusinessObject = item, PropertyName = "DateOccurred" });
            }

            if (validationResults.Count > 0)
            {
                return validationResults;
            }

            var stored = Database.Find<T>(item.RowId);
            if (stored != null)
            {
                Settle(stored, -1);
            }

            var header = Database.Find<BusinessEventEntity>(item.RowId)
                         ?? new BusinessEventEntity { EventOfType = EventOfType, Type = HeaderType, Status = BusinessEventStatus.Completed };
            item.EventId = string.IsNullOrEmpty(item.EventId) ? GetNextEventId() : item.EventId;
            header.EventId = item.EventId;
            header.CardId = CardId(item);
            header.DateOccurred = item.DateOccurred;
            header.Memo = item.Memo;
            header.BfcreationRuleId = item.BFCreationRuleId;
            header.TotalAmount = Allocations(item).Sum(allocation => allocation.Item2);
            header.SettledEventIds = SettledEventIds(item);
            Database.Save(header);

            item.RowId = header.Id;
            NumberLines(item);
            Database.Save(Copy(item));
            Settle(item, 1);
            Ledger.Post(Database, header, JournalType, BankAccountId(item), BankIsCredit, Allocations(item));
            return validationResults;
        }

        /// <summary>
        /// Deletes an event of the kind, also one the company data file holds only as a header and journal.
        /// </summary>
        public bool DeleteItem(int id, out IEnumerable<IValidationResult> validationResults)
        {
            var exists = Database.Find<BusinessEventEntity>(id)?.EventOfType == EventOfType;
            validationResults = exists
                ? new List<IValidationResult>()
                : new List<IValidationResult> { new ValidationResult(ValidationCodes.ObjectDoesntExist, Severity.Error) { PropertyName = "Id" } };
            if (!exists)
            {
                return false;
            }

            var stored = Database.Find<T>(id);
            if (stored != null)
            {
                Settle(stored, -1);
                Database.Delete<T>(id);
            }

            Ledger.Remove(Database, id);
            return true;
        }

        public void DeleteItems(List<int> ids)
        {
            ids.ForEach(id => DeleteItem(id, out _));
        }

        public string GetNextEventId()
        {
            return Ledger.NextEventId(Database, EventOfType);
        }

        /// <summary>
        /// Reversals are numbered in the same sequence as the events they reverse.
        /// </summary>
        public string GetNextReversalEventId()
        {
            return GetNextEventId();
        }
    }
}
