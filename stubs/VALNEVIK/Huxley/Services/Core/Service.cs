// Stand-in for the host's base of company-file services.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.Services.Core
{
    public abstract class Service
    {
        protected Service(ICompanyFile companyFile)
        {
            CompanyFile = companyFile;
        }

        public ICompanyFile CompanyFile { get; }

        public IApplication Application => CompanyFile.Application;
    }
}
