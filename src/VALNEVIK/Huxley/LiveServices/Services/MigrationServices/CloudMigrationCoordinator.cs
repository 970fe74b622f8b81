/*
 * Moves a local file into a cloud migration through the migration services client in five awaited
 * steps: create a migration request, fetch an upload URL, upload the file, then report the upload
 * with the file name and the blob name taken from that URL. The migration id from the first step
 * builds the path of the final status update. Upload progress reaches callers through an event
 * that is wired directly to the client.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIK.Huxley.API.Services.Migration;
using VALNEVIK.MigrationServices.SDK.Clients;
using VALNEVIK.MigrationServices.SDK.Enums;
using VALNEVIK.MigrationServices.SDK.Interfaces;
using VALNEVIK.MigrationServices.SDK.Models;

namespace VALNEVIK.Huxley.LiveServices.Services.MigrationServices
{
    public class CloudMigrationCoordinator : ICloudMigrationCoordinator
    {
        private readonly IMigrationServicesClient _client;
        private ICloudMigrationConfiguration _configuration;

        /// <summary>
        /// Builds the client from the configured address and token; the second constructor accepts
        /// an existing client instead.
        /// </summary>
        public CloudMigrationCoordinator(ICloudMigrationConfiguration configuration)
            : this(configuration, new MigrationServicesClient(configuration.MigrationServicesApiUrl, configuration.AuthenticationToken))
        {
        }

        public CloudMigrationCoordinator(ICloudMigrationConfiguration configuration, IMigrationServicesClient client)
        {
            _configuration = configuration;
            _client = client;
        }

        /// <summary>
        /// Only the upload step receives the cancellation token. An exception at any step stops the
        /// steps after it, so a migration can already be created when the upload fails.
        /// </summary>
        public async Task StartMigrationAsync(string filePath, string serialNumber, CancellationToken cancellationToken)
        {
            //1. Create Migration Request
            var migrationResponse = await _client.CreateMigrationRequestAsync<MigrationRequestModel, MigrationResponseModel>("migrations/", GetMigrationRequest(serialNumber));
            var migrationId = migrationResponse.MigrationId;

            //2. Get Upload URL and data
            var uploadResponse = await _client.GetUploadUrlAsync<UploadResponseModel>("upload/bloburl");

            //3. Upload data to that URL
            await _client.UploadFileAsync(filePath, uploadResponse.UploadUrl, cancellationToken);

            //4. Create an update model
            var updateModel = new UpdateStatusRequestModel
            {
                FileName = Path.GetFileName(filePath), //we need to pass this info to the upload service
                BlobName = GetBlobName(uploadResponse.UploadUrl),
                Status = UploadStatus.FileUploaded
            };

            //5. Update the status of the Upload
            await _client.UpdateMigrationStatusAsync(string.Format("migrations/{0}/Upload", migrationId), updateModel);
        }

        public event EventHandler<UploadFileProgressEventArgs> FileMigrationProgress
        {
            // Handlers are attached to the client itself, so they must be subscribed before
            // StartMigrationAsync to see the upload progress.
            add { _client.UploadFileProgress += value; }
            remove { _client.UploadFileProgress -= value; }
        }

        protected MigrationRequestModel GetMigrationRequest(string serialNumber)
        {
            // Region is NZ when the serial number starts with "64" and AU otherwise; for example
            // "64123" gives NZ and "12345" gives AU.
            return new MigrationRequestModel
            {
                SerialNumber = serialNumber,
                FromProduct = "ARClassic",
                ToProduct = "ARLive",
                Region = serialNumber.StartsWith("64") ? "NZ" : "AU",
                CallingSystem = "AR"
            };
        }

        protected string GetBlobName(string uploadUrl)
        {
            if (string.IsNullOrEmpty(uploadUrl))
            {
                throw new ArgumentException("The upload URL can not be null");
            }

            // The blob name is the last path segment of the upload URL; Uri.Segments covers only
            // the path, so a query string is not part of it. A relative or malformed URL makes the
            // Uri constructor throw.
            var url = new Uri(uploadUrl);
            var blobName = url.Segments.LastOrDefault();

            if (string.IsNullOrEmpty(blobName))
            {
                throw new Exception("Internal error. The blob name can not be null");
            }

            return blobName;
        }
    }
}
