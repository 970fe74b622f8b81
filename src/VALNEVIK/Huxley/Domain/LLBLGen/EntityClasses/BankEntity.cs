/*
 * Stores a bank as a row in the in-memory database.
 */
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankEntity : ISAPIBank, IRow
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// The in-memory store reads and assigns the row key through RowId, which maps to Id.
        /// </summary>
        int IRow.RowId { get => Id; set => Id = value; }
    }
}
