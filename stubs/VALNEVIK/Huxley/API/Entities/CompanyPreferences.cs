// Stand-in for the company file's preferences, from the company data file.
using System;

namespace VALNEVIK.Huxley.API.Entities
{
    public class CompanyPreferences : IIntCompanyPreferences
    {
        public bool? TaxablePaymentsReporting { get; set; }
        public bool LockPeriods { get; set; }
        public DateTime? LockDate { get; set; }
        public bool ChangeableTransactions { get; set; }
    }
}
