// Stand-in for the accounting engine's tax code row.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class TaxCodeEntity : ITaxCode, IRow
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public TaxCodeType CodeType { get; set; }

        /// <summary>
        /// The rate in percent.
        /// </summary>
        public decimal Rate { get; set; }

        public List<TaxCodeEntity> ChildrenCalculationCollection { get; set; } = new List<TaxCodeEntity>();

        IEnumerable<ITaxCode> ITaxCode.ChildrenCalculationCollection => ChildrenCalculationCollection;
        int IRow.RowId { get => Id; set => Id = value; }
    }
}
