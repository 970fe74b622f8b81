// Stand-in for the company file's preferences service.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Core
{
    [RegisterProfiledType(typeof(ICompanyPreferencesService))]
    public class CompanyPreferencesService : Service, ICompanyPreferencesService
    {
        public CompanyPreferencesService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public object GetPreferences()
        {
            return ((CompanyFile)CompanyFile).Preferences;
        }
    }
}
