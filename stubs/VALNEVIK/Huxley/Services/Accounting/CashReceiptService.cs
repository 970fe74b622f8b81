// Stand-in for the accounting engine's receive money service, with its local tax calculator and its container service.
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
    [RegisterProfiledType(typeof(ICashReceiptService))]
    [RegisterProfiledType(typeof(ICashReceiptServiceLocalTax))]
    [RegisterProfiledType(typeof(IReceiveMoneyContainerService))]
    public class CashReceiptService : EventServiceBase<CashReceiptEvent>, ICashReceiptService, ICashReceiptServiceLocalTax, IReceiveMoneyContainerService
    {
        public CashReceiptService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override BusinessEventOfType EventOfType => BusinessEventOfType.CashReceipt;
        protected override BusinessEventType HeaderType => BusinessEventType.CashReceipt;
        protected override SourceJournalType JournalType => SourceJournalType.CashReceiptsJournal;
        protected override bool BankIsCredit => false;

        public ICashReceiptEvent GetNewItem()
        {
            return new CashReceiptEvent();
        }

        public ICashReceiptEventLineBase GetNewLine()
        {
            return new CashReceiptEventLine();
        }

        public ICashReceiptEvent SetTax(ICashReceiptEvent item, int lineIndex, ITaxCode taxCode)
        {
            var line = (CashReceiptEventLine)item.Lines[lineIndex];
            line.TaxCodeId = taxCode?.Id;
            line.TaxAmount = TaxCalculator.TaxOfExclusive(taxCode, line.Amount.Value);
            return item;
        }

        public ICashReceiptEvent SetTax(ICashReceiptEvent item, int lineIndex, ITaxCode taxCode, decimal amount)
        {
            var line = (CashReceiptEventLine)item.Lines[lineIndex];
            line.Amount.Value = amount;
            line.TaxCodeId = taxCode?.Id;
            line.TaxAmount = TaxCalculator.TaxOfInclusive(taxCode, amount);
            return item;
        }

        public CashReceiptEvent SetTaxLocally(CashReceiptEvent item, int lineIndex, ITaxCode taxCode, decimal amount, IDictionary<int, ITaxCode> taxCodes, bool isForCalculation)
        {
            return (CashReceiptEvent)SetTax(item, lineIndex, taxCode, amount);
        }

        public CashReceiptEvent SetTaxLocally(CashReceiptEvent item, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes, bool isForCalculation)
        {
            return (CashReceiptEvent)SetTax(item, lineIndex, taxCode);
        }

        public void ProcessContainer(ReceiveMoneyContainer container, out int? updatedId, out string eventId)
        {
            var item = InsertItem((CashReceiptEvent)container.CashReceiptEvent);
            updatedId = item.Id;
            eventId = item.EventId;
        }

        ICashReceiptEvent ICashReceiptService.InsertItem(ICashReceiptEvent item)
        {
            return InsertItem((CashReceiptEvent)item);
        }

        ICashReceiptEvent ICashReceiptService.GetItemById(int id)
        {
            return GetItemById(id);
        }

        protected override int? BankAccountId(CashReceiptEvent item)
        {
            return item.AccountId;
        }

        protected override int? CardId(CashReceiptEvent item)
        {
            return item.CardId;
        }

        protected override IList<Tuple<int?, decimal>> Allocations(CashReceiptEvent item)
        {
            return item.Lines.Cast<CashReceiptEventLine>()
                .Select(line => Tuple.Create(line.AccountId, TaxCalculator.Gross(item.Properties, line.Amount.Value, line.TaxAmount)))
                .ToList();
        }

        protected override CashReceiptEvent Copy(CashReceiptEvent item)
        {
            var copy = Ledger.Clone(item);
            copy.Lines = item.Lines.Select(line =>
            {
                var lineCopy = Ledger.Clone((CashReceiptEventLine)line);
                lineCopy.Amount = new LineAmount { Value = line.Amount.Value };
                return (ICashReceiptEventLineBase)lineCopy;
            }).ToList();
            copy.Properties = new Dictionary<string, PropertyObject>(item.Properties);
            return copy;
        }

        protected override void Negate(CashReceiptEvent item)
        {
            item.Lines.Cast<CashReceiptEventLine>().ToList().ForEach(line =>
            {
                line.Amount.Value = -line.Amount.Value;
                line.TaxAmount = -line.TaxAmount;
            });
        }

        protected override void NumberLines(CashReceiptEvent item)
        {
            var lines = item.Lines.Cast<CashReceiptEventLine>().ToList();
            lines.Where(line => line.RecordID == 0).ToList().ForEach(line => line.RecordID = lines.Max(l => l.RecordID) + 1);
        }
    }
}
