/*
 * Read-only settings that supply the migration services API URL and an authentication token.
 */
namespace VALNEVIK.Huxley.LiveServices.Services.MigrationServices
{
    public interface ICloudMigrationConfiguration
    {
        string MigrationServicesApiUrl { get; }

        string AuthenticationToken { get; }
    }
}
