/*
 * States of a cloud migration upload; Undefined is the first member, so it is the default value.
 */
namespace VALNEVIK.Huxley.LiveServices.Services.MigrationServices
{
    public enum CloudMigrationStatus
    {
        Undefined,
        UploadStarted,
        UploadCompleted,
        UploadFailed,
        CloudMigrationInProgress
    }
}
