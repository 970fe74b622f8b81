// Stand-in for the company file's stored data: the company data file the host loads.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.API.Core
{
    public class CompanyData
    {
        public Guid Id { get; set; }
        public ComplianceRegion ComplianceRegion { get; set; }
        public DateTime ConvertDate { get; set; }
        public bool IsOnlineFile { get; set; }
        public int CurrentUserId { get; set; }
        public string Culture { get; set; }
        public Dictionary<DefaultAccountSettingType, int> DefaultAccounts { get; set; } = new Dictionary<DefaultAccountSettingType, int>();
        public List<AccountEntity> Accounts { get; set; } = new List<AccountEntity>();

        public void Load(InMemoryDatabase database)
        {
            Accounts.ForEach(database.Save);
        }
    }
}
