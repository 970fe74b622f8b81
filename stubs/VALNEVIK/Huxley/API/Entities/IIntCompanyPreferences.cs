// Stand-in for the company file's preferences.
using System;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IIntCompanyPreferences
    {
        bool? TaxablePaymentsReporting { get; }
        bool LockPeriods { get; }
        DateTime? LockDate { get; }
        bool ChangeableTransactions { get; }
    }
}
