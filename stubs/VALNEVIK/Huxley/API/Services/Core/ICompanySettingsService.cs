// Stand-in for the company file's settings service.
namespace VALNEVIK.Huxley.API.Services.Core
{
    public interface ICompanySettingsService
    {
        object GetSettings();
        void SetSettings(object settings);
    }
}
