// Stand-in for the company file's stored settings row.
using System;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.API.Entities
{
    public class CompanySettings : IIntCompanySettings, IRow
    {
        public int Id { get; set; }
        public long? BankFeedLastBalanceId { get; set; }
        public string BankFeedTranslatorId { get; set; }
        public DateTime BankFeedLastRequest { get; set; }

        int IRow.RowId { get => Id; set => Id = value; }
    }
}
