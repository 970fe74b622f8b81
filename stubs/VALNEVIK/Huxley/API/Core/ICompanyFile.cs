// Stand-in for the host's open company file.
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.API.Core
{
    public interface ICompanyFile : ISAPICompanyFile
    {
        CompanyFileConnection Connection { get; }
        ProductProfile ProductProfile { get; }
        AccountingProperties AccountingProperties { get; }
        bool IsOnlineFile { get; }
        User CurrentUser { get; }
        Culture Culture { get; }
        RepositoryFactory RepositoryFactory { get; }

        UnitOfWork GetNewUnitOfWork(bool readOnly);
    }
}
