// Stand-in for the accounting engine's journal line contract.
using System;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IJournalLine
    {
        int Id { get; }
        int AccountId { get; }
        bool IsCredit { get; }
        decimal? Amount { get; }
        bool Cleared { get; }
        DateTime? ReconciledDate { get; }
        IJournalTransaction JournalParent { get; }
    }
}
