/*
 * Contract for creating banks and for reading or saving them through an adapter context, with
 * lookups by arrays of codes or names.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public interface IBankRepository
    {
        ISAPIBank GetNewBank();

        IEnumerable<ISAPIBank> GetBankByCode(IAdapterContext context, string[] codes);

        IEnumerable<ISAPIBank> GetBankByName(IAdapterContext context, string[] names);

        void AddBank(IAdapterContext context, ISAPIBank bank);
    }
}
