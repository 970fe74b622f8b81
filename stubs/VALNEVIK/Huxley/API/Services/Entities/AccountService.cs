// Stand-in for the accounting engine's account service over the company file's accounts.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    [RegisterProfiledType(typeof(IAccountService))]
    public class AccountService : Service, IAccountService
    {
        public AccountService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public IAccount GetItemById(int id)
        {
            return CompanyFile.Connection.Database.Find<AccountEntity>(id);
        }
    }
}
