// Stand-in for the host's company file: its database is in memory, loaded from a company data file.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Security.Licensing;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities.DataPlatformTelemetry;
using VALNEVIK.Huxley.Utilities.EventEmitter;

namespace VALNEVIK.Huxley.API.Core
{
    public class CompanyFile : ICompanyFile
    {
        public CompanyFile(IApplication application, string dataFile)
        {
            var data = JsonConvert.DeserializeObject<CompanyData>(File.ReadAllText(dataFile));
            Application = application;
            Licence = new Licence(data.Id);
            ProductProfile = new ProductProfile { ComplianceRegion = data.ComplianceRegion };
            AccountingProperties = new AccountingProperties { ConvertDate = data.ConvertDate };
            IsOnlineFile = data.IsOnlineFile;
            CurrentUser = new User { Id = data.CurrentUserId };
            Culture = new Culture { CultureInfo = new CultureInfo(data.Culture ?? "en-AU") };
            DefaultAccountSettingsService = new DefaultAccountSettingsService(data.DefaultAccounts);
            Preferences = data.Preferences;
            Container.Register<IEventEmitter>(new EventEmitter());
            Container.Register<IDataPlatformTelemetryPublisher>(new DataPlatformTelemetryPublisher());
            data.Load(Connection.Database);
        }

        public IApplication Application { get; }
        public CompanyFileConnection Connection { get; } = new CompanyFileConnection(new InMemoryDatabase());
        public Licence Licence { get; }
        public ServiceContainer Container { get; } = new ServiceContainer();
        public ProductProfile ProductProfile { get; }
        public AccountingProperties AccountingProperties { get; }
        public bool IsOnlineFile { get; }
        public User CurrentUser { get; }
        public Culture Culture { get; }
        public RepositoryFactory RepositoryFactory { get; } = new RepositoryFactory();
        public IDefaultAccountSettingsService DefaultAccountSettingsService { get; }
        public CompanyPreferences Preferences { get; }

        public UnitOfWork GetNewUnitOfWork(bool readOnly)
        {
            return new UnitOfWork(Connection.Database);
        }
    }

    public class Culture
    {
        public CultureInfo CultureInfo { get; set; }
    }

    public class ProductProfile
    {
        public ComplianceRegion ComplianceRegion { get; set; }
    }

    public class AccountingProperties
    {
        public DateTime ConvertDate { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
    }
}
