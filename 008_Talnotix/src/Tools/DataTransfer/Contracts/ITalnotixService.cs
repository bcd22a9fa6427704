/*
 * Wraps the remote service calls used by the transfer: login, reading the drive configuration,
 * listing entries, creating folders, reading folder and file info, and uploading files. Except for
 * LoginSso, each member is asynchronous, and the request-based calls accept a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Talnotix.Common.ApiProfile.Model;
using Talnotix.Core.Contracts.Model.Drive;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Drive.UI.Contracts.Model;
using Talnotix.Tools.DataTransfer.Model;

namespace Talnotix.Tools.DataTransfer.Contracts
{
    public interface ITalnotixService
    {
        /// <summary>
        /// LoginSso is synchronous, while LoginAsync takes the same three arguments and returns a
        /// Task.
        /// </summary>
        void LoginSso(DriveProfile profile, LoginCredentials loginCredentials, ProxyCredentials proxyCredentials);
        Task LoginAsync(DriveProfile profile, LoginCredentials loginCredentials, ProxyCredentials proxyCredentials);
        Task<DriveConfiguration> GetDriveConfigurationAsync();
        Task<EnumerationResponse> EnumerateFileSystemEntriesAsync(EnumerateFileSystemEntriesRequest request, CancellationToken cancellationToken);
        Task<FolderEntry> CreateFolderAsync(CreateFolderRequest request, CancellationToken cancellationToken);
        Task<FolderEntry> GetFolderInfoAsync(GetFolderInfoRequest request, CancellationToken cancellationToken);
        Task<FileEntry> GetFileInfoAsync(GetFileInfoRequest request, CancellationToken cancellationToken);
        /// <summary>
        /// Common.IO resolves relative to the enclosing Talnotix namespace. monitoringFunc receives
        /// stream status updates and returns a bool. maximumBandwidthKbps caps the upload rate in
        /// kilobits per second.
        /// </summary>
        Task<FileEntry> UploadFileAsync(string parentId, IFileInfo fileInfo, System.Func<Common.IO.MonitoringStreamStatus, bool> monitoringFunc, string fileId, string parentVersionId, int maximumBandwidthKbps, CancellationToken cancellationToken);
    }
}
