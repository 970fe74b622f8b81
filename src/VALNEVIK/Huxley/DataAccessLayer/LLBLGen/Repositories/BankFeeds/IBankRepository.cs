using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IBankRepository
    {
        ISAPIBank GetNewBank();

        IEnumerable<ISAPIBank> GetBankByCode(IAdapterContext context, string[] codes);

        void AddBank(IAdapterContext context, ISAPIBank bank);
    }
}
