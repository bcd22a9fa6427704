using System;
using System.Threading.Tasks;
using Talnotix.Core.Contracts.Model.Drive;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Model.Login;
using Talnotix.Core.Contracts.Model.Ping;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Core.Contracts.Requests.Login;

namespace Talnotix.Core.Contracts
{
    /// <summary>
    /// The calls of the Core API that the clients make.
    /// </summary>
    public interface ICore : IDisposable
    {
        Task<PingInfo> PingAsync();

        Task<SessionKey> CreateSessionKeyAsync(CreateSessionKeyRequest request);

        Task<DriveConfiguration> GetDriveConfigurationAsync();

        Task<EnumerationResponse> EnumerateFileSystemEntriesAsync(EnumerateFileSystemEntriesRequest request);

        Task<FolderEntry> CreateFolderAsync(CreateFolderRequest request);

        Task<FolderEntry> GetFolderInfoAsync(GetFolderInfoRequest request);

        Task<FileEntry> GetFileInfoAsync(GetFileInfoRequest request);

        Task<FileEntry> UploadFileAsync(UploadFileRequest request);

        Task<MultipartFileUploadSession> InitiateMultipartFileUploadAsync(InitiateMultipartFileUploadRequest request);

        Task<UploadFilePartResult> UploadFilePartAsync(UploadFilePartRequest request);

        Task<FileEntry> CompleteMultipartFileUploadAsync(CompleteMultipartFileUploadRequest request);
    }

    /// <summary>
    /// Test hooks of a Core client; nothing uses them.
    /// </summary>
    public interface ICoreTests
    {
    }
}
