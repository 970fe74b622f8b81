// Stand-in for the accounting engine's base of its invoice and bill services over the company file's invoices and bills.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.Services.Accounting
{
    /// <summary>
    /// A reversal is an invoice or bill of the opposite amount whose journal reverses the one it reverses, and it clears
    /// that one's balance.
    /// </summary>
    public abstract class DocumentEventService<T> : Service, IEventService<T> where T : DocumentEvent, new()
    {
        protected DocumentEventService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected abstract BusinessEventOfType EventOfType { get; }

        public T GetItemById(int id)
        {
            var document = CompanyFile.Connection.Database.Find<BusinessEventEntity>(id);
            return document?.EventOfType != EventOfType
                ? null
                : new T { Id = document.Id, EventId = document.EventId, CardId = document.CardId, DateOccurred = document.DateOccurred, Memo = document.Memo, BFCreationRuleId = document.BfcreationRuleId, TotalAmount = document.TotalAmount };
        }

        public T GetReversal(T item)
        {
            return new T { CardId = item.CardId, DateOccurred = item.DateOccurred, TotalAmount = -item.TotalAmount, ReversedEventId = item.Id };
        }

        public T InsertItem(T item)
        {
            var database = CompanyFile.Connection.Database;
            var header = new BusinessEventEntity
            {
                EventOfType = EventOfType,
                Status = BusinessEventStatus.Completed,
                EventId = item.EventId ?? GetNextEventId(),
                CardId = item.CardId,
                DateOccurred = item.DateOccurred,
                Memo = item.Memo,
                TotalAmount = item.TotalAmount
            };
            database.Save(header);
            Ledger.PostReversal(database, header, item.ReversedEventId.GetValueOrDefault());
            Ledger.Settle(database, item.ReversedEventId, -item.TotalAmount);
            return GetItemById(header.Id);
        }

        public bool DeleteItem(int id, out IEnumerable<IValidationResult> validationResults)
        {
            var exists = GetItemById(id) != null;
            validationResults = exists
                ? new List<IValidationResult>()
                : new List<IValidationResult> { new ValidationResult(ValidationCodes.ObjectDoesntExist, Severity.Error) { PropertyName = "Id" } };
            if (exists)
            {
                Ledger.Remove(CompanyFile.Connection.Database, id);
            }

            return exists;
        }

        public string GetNextEventId()
        {
            return Ledger.NextEventId(CompanyFile.Connection.Database, EventOfType);
        }
    }
}
