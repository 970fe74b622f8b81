// Stand-in for the company file's preferences service.
namespace VALNEVIK.Huxley.API.Services.Core
{
    public interface ICompanyPreferencesService
    {
        object GetPreferences();
    }
}
