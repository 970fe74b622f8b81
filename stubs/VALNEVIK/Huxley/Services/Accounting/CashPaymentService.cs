// Stand-in for the accounting engine's spend money service, with its local tax calculator and its container service.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.Services.Accounting
{
    [RegisterProfiledType(typeof(ICashPaymentService))]
    [RegisterProfiledType(typeof(ICashPaymentServiceLocalTax))]
    [RegisterProfiledType(typeof(ISpendMoneyContainerService))]
    public class CashPaymentService : EventServiceBase<CashPaymentEvent>, ICashPaymentService, ICashPaymentServiceLocalTax, ISpendMoneyContainerService
    {
        public CashPaymentService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override BusinessEventOfType EventOfType => BusinessEventOfType.CashPayment;
        protected override BusinessEventType HeaderType => BusinessEventType.CashPayment;
        protected override SourceJournalType JournalType => SourceJournalType.CashPaymentJournal;
        protected override bool BankIsCredit => true;

        public ICashPaymentEvent GetNewItem()
        {
            return new CashPaymentEvent();
        }

        public ICashPaymentEventLineBase GetNewLine()
        {
            return new CashPaymentEventLine();
        }

        public ICashPaymentEvent SetTax(ICashPaymentEvent item, int lineIndex, ITaxCode taxCode)
        {
            var line = (CashPaymentEventLine)item.Lines[lineIndex];
            line.TaxCodeId = taxCode?.Id;
            line.TaxAmount = TaxCalculator.TaxOfExclusive(taxCode, line.Amount.Value);
            return item;
        }

        public ICashPaymentEvent SetTax(ICashPaymentEvent item, int lineIndex, ITaxCode taxCode, decimal amount)
        {
            var line = (CashPaymentEventLine)item.Lines[lineIndex];
            line.Amount.Value = amount;
            line.TaxCodeId = taxCode?.Id;
            line.TaxAmount = TaxCalculator.TaxOfInclusive(taxCode, amount);
            return item;
        }

        public ICashPaymentEvent SetTax(ICashPaymentEvent item, int lineIndex, ITaxCode taxCode, decimal amount, IDictionary<int, ITaxCode> taxCodes)
        {
            return SetTax(item, lineIndex, taxCode, amount);
        }

        public CashPaymentEvent SetTaxLocally(CashPaymentEvent item, int lineIndex, ITaxCode taxCode, decimal amount, IDictionary<int, ITaxCode> taxCodes, bool isForCalculation)
        {
            return (CashPaymentEvent)SetTax(item, lineIndex, taxCode, amount);
        }

        public CashPaymentEvent SetTaxLocally(CashPaymentEvent item, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes, bool isForCalculation)
        {
            return (CashPaymentEvent)SetTax(item, lineIndex, taxCode);
        }

        public void ProcessContainer(SpendMoneyContainer container, out int? updatedId, out string eventId, out Guid? uid, out IEnumerable<IValidationResult> validationResults)
        {
            var item = InsertItem((CashPaymentEvent)container.CashPaymentEvent);
            validationResults = new List<IValidationResult>();
            updatedId = item.Id;
            eventId = item.EventId;
            uid = item.UID;
        }

        public void ProcessContainer(SpendMoneyContainer container, ref int? businessEventId, ref string eventIdentifier, ref Guid? eventHash, ref Guid eventKey)
        {
            var item = InsertItem((CashPaymentEvent)container.CashPaymentEvent);
            businessEventId = item.Id;
            eventIdentifier = item.EventId;
            eventKey = item.UID;
        }

        ICashPaymentEvent ICashPaymentService.InsertItem(ICashPaymentEvent item)
        {
            return InsertItem((CashPaymentEvent)item);
        }

        ICashPaymentEvent ICashPaymentService.GetItemById(int id)
        {
            return GetItemById(id);
        }

        protected override int? BankAccountId(CashPaymentEvent item)
        {
            return item.AccountId;
        }

        protected override int? CardId(CashPaymentEvent item)
        {
            return item.CardId;
        }

        protected override IList<Tuple<int?, decimal>> Allocations(CashPaymentEvent item)
        {
            return item.Lines.Cast<CashPaymentEventLine>()
                .Select(line => Tuple.Create(line.AccountId, TaxCalculator.Gross(item.Properties, line.Amount.Value, line.TaxAmount)))
                .ToList();
        }

        protected override CashPaymentEvent Copy(CashPaymentEvent item)
        {
            var copy = Ledger.Clone(item);
            copy.Lines = item.Lines.Select(line =>
            {
                var lineCopy = Ledger.Clone((CashPaymentEventLine)line);
                lineCopy.Amount = new LineAmount { Value = line.Amount.Value };
                return (ICashPaymentEventLineBase)lineCopy;
            }).ToList();
            copy.Properties = new Dictionary<string, PropertyObject>(item.Properties);
            return copy;
        }

        protected override void Negate(CashPaymentEvent item)
        {
            item.Lines.Cast<CashPaymentEventLine>().ToList().ForEach(line =>
            {
                line.Amount.Value = -line.Amount.Value;
                line.TaxAmount = -line.TaxAmount;
            });
        }

        protected override void NumberLines(CashPaymentEvent item)
        {
            var lines = item.Lines.Cast<CashPaymentEventLine>().ToList();
            lines.Where(line => line.RecordID == 0).ToList().ForEach(line => line.RecordID = lines.Max(l => l.RecordID) + 1);
        }
    }
}
