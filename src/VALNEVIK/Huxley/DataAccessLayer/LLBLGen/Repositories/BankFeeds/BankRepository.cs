/*
 * Builds, finds and saves banks through an adapter context: each lookup fetches the banks, keeps
 * those whose code or name is in the given array and returns them as a list.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class BankRepository : IBankRepository
    {
        public ISAPIBank GetNewBank()
        {
            return new BankEntity();
        }

        public IEnumerable<ISAPIBank> GetBankByCode(IAdapterContext context, string[] codes)
        {
            return context.Fetch<BankEntity>().Where(bank => codes.Contains(bank.Code)).ToList();
        }

        public void AddBank(IAdapterContext context, ISAPIBank bank)
        {
            // Throws InvalidCastException for any ISAPIBank that is not a BankEntity, such as one
            // not made by GetNewBank.
            context.Write(database => database.Save((BankEntity)bank));
        }

        public IEnumerable<ISAPIBank> GetBankByName(IAdapterContext context, string[] names)
        {
            return context.Fetch<BankEntity>().Where(bank => names.Contains(bank.Name)).ToList();
        }
    }
}
