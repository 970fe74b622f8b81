// Stand-in for the company file's stored data: the company data file the host loads.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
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
        public CompanyPreferences Preferences { get; set; } = new CompanyPreferences();
        public Dictionary<DefaultAccountSettingType, int> DefaultAccounts { get; set; } = new Dictionary<DefaultAccountSettingType, int>();
        public List<AccountEntity> Accounts { get; set; } = new List<AccountEntity>();
        public List<TaxCodeEntity> TaxCodes { get; set; } = new List<TaxCodeEntity>();
        public List<CardEntity> Cards { get; set; } = new List<CardEntity>();

        /// <summary>
        /// Open invoices and bills, and other events that journal transactions below belong to.
        /// </summary>
        public List<BusinessEventEntity> BusinessEvents { get; set; } = new List<BusinessEventEntity>();

        public List<JournalTransactionEntity> JournalTransactions { get; set; } = new List<JournalTransactionEntity>();

        public void Load(InMemoryDatabase database)
        {
            database.Save(new CompanySettings());
            Accounts.ForEach(database.Save);
            TaxCodes.ForEach(database.Save);
            Cards.ForEach(database.Save);
            BusinessEvents.ForEach(database.Save);
            foreach (var journalTransaction in JournalTransactions)
            {
                database.Save(journalTransaction);
                foreach (var journalLine in journalTransaction.JournalLines)
                {
                    journalLine.JournalTransactionId = journalTransaction.Id;
                    database.Save(journalLine);
                }
            }
        }
    }
}
