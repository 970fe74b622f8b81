// Stand-in for the company file's bank feed settings.
using System;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IIntCompanySettings
    {
        long? BankFeedLastBalanceId { get; set; }
        string BankFeedTranslatorId { get; set; }
        DateTime BankFeedLastRequest { get; set; }
    }
}
