// Stand-in for the company file's settings service over its stored settings row.
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Core
{
    [RegisterProfiledType(typeof(ICompanySettingsService))]
    public class CompanySettingsService : Service, ICompanySettingsService
    {
        public CompanySettingsService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public object GetSettings()
        {
            return CompanyFile.Connection.Database.Rows<CompanySettings>().Single();
        }

        public void SetSettings(object settings)
        {
            CompanyFile.Connection.Database.Save((CompanySettings)settings);
        }
    }
}
