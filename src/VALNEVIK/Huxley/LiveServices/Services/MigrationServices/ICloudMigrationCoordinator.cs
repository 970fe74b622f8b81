/*
 * Contract for starting a cloud migration of a file asynchronously, given its path and a serial
 * number. The migration can be cancelled by token, and progress is raised through an
 * upload-progress event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using VALNEVIK.Huxley.API.Services.Migration;

namespace VALNEVIK.Huxley.LiveServices.Services.MigrationServices
{
    public interface ICloudMigrationCoordinator
    {
        event EventHandler<UploadFileProgressEventArgs> FileMigrationProgress;
        Task StartMigrationAsync(string filePath, string serialNumber, CancellationToken cancellationToken);
    }
}
