// Stand-in for the accounting engine's account row.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class AccountEntity : IAccount, IRow
    {
        public int Id { get; set; }
        public string AccountName { get; set; }
        public string AccountDescription { get; set; }
        public int? TaxCodeRecordId { get; set; }
        public SubAccountType SubType { get; set; }
        public BankingDetails BankingDetails { get; set; } = new BankingDetails();

        int IRow.RowId { get => Id; set => Id = value; }
    }
}
