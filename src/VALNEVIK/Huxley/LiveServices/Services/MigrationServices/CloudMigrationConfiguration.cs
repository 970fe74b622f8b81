/*
 * Holds the migration service address and the authentication token; a null address falls back to a
 * fixed default, while the token is stored exactly as given.
 */
namespace VALNEVIK.Huxley.LiveServices.Services.MigrationServices
{
    public class CloudMigrationConfiguration : ICloudMigrationConfiguration
    {
        public CloudMigrationConfiguration(string migrationServicesApiUrl, string authenticationToken)
        {
            MigrationServicesApiUrl = migrationServicesApiUrl ?? "https://migration-sit.example"; //default to SIT url
            AuthenticationToken = authenticationToken;
        }

        public string MigrationServicesApiUrl { get; private set; }

        public string AuthenticationToken { get; private set; }
    }

}
