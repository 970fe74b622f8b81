// Stand-in for the accounting engine's default account settings service.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface IDefaultAccountSettingsService
    {
        DefaultAccount GetDefaultAccount(DefaultAccountSettingType type);
    }

    public class DefaultAccount
    {
        public DefaultAccountSettingType Type { get; set; }
        public int? AccountId { get; set; }
    }
}
