using System;
using System.Linq;
using System.Threading.Tasks;
using Talnotix.Core.Contracts;
using Talnotix.Core.Contracts.Exceptions;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Core.Contracts.Requests.Login;
using Talnotix.Core.Contracts.Utilities;
using Xunit;

namespace Talnotix.Tests.Core
{
    /// <summary>
    /// The Core API client, as CoreClientFactory creates it, against the stand-in server.
    /// </summary>
    public class CoreClientTests : IClassFixture<CoreApiServerFixture>
    {
        private readonly CoreApiServerFixture m_Server;

        public CoreClientTests(CoreApiServerFixture server)
        {
            m_Server = server;
        }

        private async Task<ICore> LoginAsync()
        {
            using (var core = m_Server.Create(CoreApiServerFixture.ApplicationKeyId, CoreApiServerFixture.ApplicationSecret))
            {
                var key = await core.CreateSessionKeyAsync(new CreateSessionKeyRequest
                {
                    DeviceName = "pc", LoginId = CoreApiServerFixture.LoginId, Password = CoreApiServerFixture.Password
                });
                return m_Server.Create(key.AccessKeyId, key.SecretAccessKey);
            }
        }

        private static async Task<IFileSystemEntry[]> ListAsync(ICore core, string folderId, FileSystemEnumerationType type = FileSystemEnumerationType.All)
        {
            return (await core.EnumerateFileSystemEntriesAsync(new EnumerateFileSystemEntriesRequest { FolderId = folderId, Type = type })).Entries;
        }

        private static async Task<FolderEntry> FolderAsync(ICore core, string name)
        {
            return (FolderEntry)(await ListAsync(core, Constants.RootFolderId)).Single(e => e.Name == name);
        }

        [Fact]
        public async Task PingAnswersWithoutKeys()
        {
            using (var core = m_Server.Create(string.Empty, string.Empty))
                Assert.NotNull(await core.PingAsync());
        }

        [Fact]
        public async Task SessionKeyNeedsTheRightPasswordAndApplicationKey()
        {
            using (var core = await LoginAsync())
                Assert.NotNull(await core.GetDriveConfigurationAsync());

            using (var core = m_Server.Create(CoreApiServerFixture.ApplicationKeyId, CoreApiServerFixture.ApplicationSecret))
                await Assert.ThrowsAsync<UnauthorizedAccessCoreException>(() => core.CreateSessionKeyAsync(new CreateSessionKeyRequest
                {
                    DeviceName = "pc", LoginId = CoreApiServerFixture.LoginId, Password = "wrong"
                }));
            using (var core = m_Server.Create(CoreApiServerFixture.ApplicationKeyId, "forged"))
                await Assert.ThrowsAsync<UnauthorizedAccessCoreException>(() => core.CreateSessionKeyAsync(new CreateSessionKeyRequest
                {
                    DeviceName = "pc", LoginId = CoreApiServerFixture.LoginId, Password = CoreApiServerFixture.Password
                }));
            using (var core = m_Server.Create(CoreApiServerFixture.ApplicationKeyId, CoreApiServerFixture.ApplicationSecret))
                await Assert.ThrowsAsync<ArgumentException>(() => core.CreateSessionKeyAsync(new CreateSessionKeyRequest { LoginId = "x" }));
        }

        [Fact]
        public async Task DriveConfigurationIsRead()
        {
            using (var core = await LoginAsync())
            {
                var configuration = await core.GetDriveConfigurationAsync();

                Assert.True(configuration.MaximumFileSize > 0);
                Assert.False(string.IsNullOrWhiteSpace(configuration.IgnoreFileNamePattern));
            }
        }

        [Fact]
        public async Task FolderListsAllFoldersOnlyOrFilesOnly()
        {
            using (var core = await LoginAsync())
            {
                var docs = await FolderAsync(core, "Docs");
                Assert.Equal("/Docs", docs.Path);

                var all = await ListAsync(core, docs.Id);
                Assert.Equal(new[] { "Sub", "a.txt" }, all.Select(e => e.Name));
                Assert.IsType<FolderEntry>(all[0]);
                Assert.IsType<FileEntry>(all[1]);
                Assert.Equal(new[] { "Sub" }, (await ListAsync(core, docs.Id, FileSystemEnumerationType.FolderOnly)).Select(e => e.Name));
                Assert.Equal(new[] { "a.txt" }, (await ListAsync(core, docs.Id, FileSystemEnumerationType.FilesOnly)).Select(e => e.Name));
            }
        }

        [Fact]
        public async Task FolderIsCreatedOnceAndOnlyWhereAllowed()
        {
            using (var core = await LoginAsync())
            {
                var sub = (await ListAsync(core, (await FolderAsync(core, "Docs")).Id, FileSystemEnumerationType.FolderOnly)).Single();
                var request = new CreateFolderRequest { ParentId = sub.Id, Name = "New-" + Guid.NewGuid().ToString("N"), CreationTime = DateTime.UtcNow };

                var created = await core.CreateFolderAsync(request);
                Assert.Equal(request.Name, created.Name);
                Assert.Equal("/Docs/Sub/" + request.Name, created.Path);
                Assert.Contains(await ListAsync(core, sub.Id), e => e.Id == created.Id);

                await Assert.ThrowsAsync<NameConflictCoreException>(() => core.CreateFolderAsync(new CreateFolderRequest { ParentId = sub.Id, Name = request.Name.ToUpperInvariant() }));
                await Assert.ThrowsAsync<AccessDeniedCoreException>(async () =>
                    await core.CreateFolderAsync(new CreateFolderRequest { ParentId = (await FolderAsync(core, "Locked")).Id, Name = "x" }));
                await Assert.ThrowsAsync<ArgumentException>(() => core.CreateFolderAsync(new CreateFolderRequest { ParentId = sub.Id, Name = "a:b" }));
            }
        }

        [Fact]
        public async Task FolderInfoCarriesTheAccessRights()
        {
            using (var core = await LoginAsync())
            {
                var docs = await core.GetFolderInfoAsync(new GetFolderInfoRequest { FolderId = (await FolderAsync(core, "Docs")).Id });
                var locked = await core.GetFolderInfoAsync(new GetFolderInfoRequest { FolderId = (await FolderAsync(core, "Locked")).Id });

                Assert.Equal("Docs", docs.Name);
                Assert.True(docs.Access.Has(FolderAccess.Modify | FolderAccess.Delete));
                Assert.False(locked.Access.Has(FolderAccess.Modify));
                await Assert.ThrowsAsync<CoreException>(() => core.GetFolderInfoAsync(new GetFolderInfoRequest { FolderId = "missing" }));
            }
        }

        [Fact]
        public async Task FileInfoNamesItsCurrentVersion()
        {
            using (var core = await LoginAsync())
            {
                var listed = (FileEntry)(await ListAsync(core, (await FolderAsync(core, "Docs")).Id, FileSystemEnumerationType.FilesOnly)).Single();

                var file = await core.GetFileInfoAsync(new GetFileInfoRequest { FileId = listed.Id });

                Assert.Equal("a.txt", file.Name);
                Assert.Equal(listed.CurrentVersion.VersionId, file.CurrentVersion.VersionId);
            }
        }

        [Fact]
        public async Task SessionKeyOfAnotherServerIsRefused()
        {
            using (var core = m_Server.Create("unknown", "secret"))
                await Assert.ThrowsAsync<UnauthorizedAccessCoreException>(() => core.GetDriveConfigurationAsync());
        }
    }
}
