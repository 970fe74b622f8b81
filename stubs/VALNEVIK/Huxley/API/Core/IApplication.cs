// Stand-in for the host application: it creates the registered services for a company file.
using System;

namespace VALNEVIK.Huxley.API.Core
{
    public interface IApplication
    {
        IHuxleyConfigurationSettings ConfigurationSettings { get; }

        Version Version { get; }

        T CreateService<T>(ICompanyFile companyFile);
    }
}
