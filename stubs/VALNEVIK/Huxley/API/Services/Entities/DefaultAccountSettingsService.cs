// Stand-in for the accounting engine's default account settings, from the company data file.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    [RegisterProfiledType(typeof(IDefaultAccountSettingsService))]
    public class DefaultAccountSettingsService : IDefaultAccountSettingsService
    {
        private readonly IDictionary<DefaultAccountSettingType, int> _accounts;

        public DefaultAccountSettingsService(IDictionary<DefaultAccountSettingType, int> accounts)
        {
            _accounts = accounts;
        }

        public DefaultAccountSettingsService(ICompanyFile companyFile)
            : this(((DefaultAccountSettingsService)companyFile.DefaultAccountSettingsService)._accounts)
        {
        }

        public DefaultAccount GetDefaultAccount(DefaultAccountSettingType type)
        {
            return _accounts.TryGetValue(type, out var accountId) ? new DefaultAccount { Type = type, AccountId = accountId } : null;
        }
    }
}
