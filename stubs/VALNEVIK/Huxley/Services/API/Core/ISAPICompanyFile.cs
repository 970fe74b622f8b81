// Stand-in for the host's company file as the service layer sees it.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Security.Licensing;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.Services.API.Core
{
    public interface ISAPICompanyFile
    {
        IApplication Application { get; }
        Licence Licence { get; }
        ServiceContainer Container { get; }
        IDefaultAccountSettingsService DefaultAccountSettingsService { get; }
    }
}
