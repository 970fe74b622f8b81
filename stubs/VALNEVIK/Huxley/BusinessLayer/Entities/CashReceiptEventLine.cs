// Stand-in for the accounting engine's receive money line.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class CashReceiptEventLine : ICashReceiptEventLineBase
    {
        public int RecordID { get; set; }
        public int Id => RecordID;
        public int? AccountId { get; set; }
        public LineAmount Amount { get; set; } = new LineAmount();
        public string Description { get; set; }
        public int? JobId { get; set; }
        public decimal? UnitCount { get; set; }
        public int? TaxCodeId { get; set; }
        public decimal TaxAmount { get; set; }
    }
}
