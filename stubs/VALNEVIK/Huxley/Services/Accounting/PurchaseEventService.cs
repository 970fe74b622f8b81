// Stand-in for the accounting engine's purchase (bill) service over the company file's bills.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.Services.Accounting
{
    /// <summary>
    /// A reversal is a bill of the opposite amount whose journal reverses the bill's, and it clears the bill's balance.
    /// </summary>
    [RegisterProfiledType(typeof(IPurchaseEventService))]
    public class PurchaseEventService : Service, IPurchaseEventService, IEventService<PurchaseEvent>
    {
        public PurchaseEventService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public PurchaseEvent GetItemById(int id)
        {
            var bill = CompanyFile.Connection.Database.Find<BusinessEventEntity>(id);
            return bill?.EventOfType != BusinessEventOfType.SupplierBill
                ? null
                : new PurchaseEvent { Id = bill.Id, EventId = bill.EventId, CardId = bill.CardId, DateOccurred = bill.DateOccurred, Memo = bill.Memo, BFCreationRuleId = bill.BfcreationRuleId, TotalAmount = bill.TotalAmount };
        }

        public PurchaseEvent GetReversal(PurchaseEvent item)
        {
            return new PurchaseEvent { CardId = item.CardId, DateOccurred = item.DateOccurred, TotalAmount = -item.TotalAmount, ReversedEventId = item.Id };
        }

        public PurchaseEvent InsertItem(PurchaseEvent item)
        {
            var database = CompanyFile.Connection.Database;
            var header = new BusinessEventEntity
            {
                EventOfType = BusinessEventOfType.SupplierBill,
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
            return Ledger.NextEventId(CompanyFile.Connection.Database, BusinessEventOfType.SupplierBill);
        }
    }
}
