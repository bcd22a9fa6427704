/*
 * Uploads one local file or folder at a time into a remote folder tree, reporting status and
 * progress through callbacks on the caller's view-model item. TransferAsync turns the local path
 * into a remote parent folder id through the folder map, then either creates a remote folder or
 * uploads a file. Before a file upload it may check the parent folder's existing files, to skip
 * the file or to upload it as a new version of a same-named entry. File listings per parent folder
 * are held in a per-instance memory cache for five minutes, so sibling files can reuse one
 * enumeration. Errors become statuses on the item, except authorization failures, which are
 * rethrown; Dispose releases the cache.
 */
using Talnotix.Common.Extensions;
using Talnotix.Common.IO;
using Talnotix.Common.Log;
using Talnotix.Common.WebApi.Client;
using Talnotix.Core.Contracts.Exceptions;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Database;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Properties;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Pools;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Talnotix.Tools.DataTransfer.Utilities;
using Talnotix.Tools.DataTransfer.ViewModel;

#pragma warning disable S1006
#pragma warning disable S1451

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// Stateful only through its listing cache and two option flags, so one instance can serve many
    /// TransferAsync calls that share the same target folder and folder map.
    /// </summary>
    internal class DataTransferItemUploader:
        IDataTransferItemUploader,
        IDisposable
    {
        private static readonly ILog Log;

        /// <summary>
        /// Absolute lifetime of a cached folder listing, counted from when it is added; set to five
        /// minutes in the static constructor.
        /// </summary>
        private static readonly TimeSpan FolderEntriesCacheDuration;

        private readonly IDiskService _diskService;

        private readonly ITalnotixService _talnotixService;

        /// <summary>
        /// Remote folder id that the source tree is mapped under; used both to build remote paths
        /// and to resolve parent folder ids.
        /// </summary>
        private readonly String _targetFolderId;

        /// <summary>
        /// Resolves a remote parent path to a folder id; folders created here earlier let later
        /// items find their parent.
        /// </summary>
        private readonly FolderIdMap _folderMap;

        /// <summary>
        /// Maps a parent folder id to its files-only listing; owned by this instance and disposed
        /// in Dispose(Boolean).
        /// </summary>
        private readonly MemoryCache _folderEntriesCache;

        /// <summary>
        /// When true, a metadata write goes through the disk service after each folder or file is
        /// handled, including a folder whose creation hit a name conflict.
        /// </summary>
        public bool UseMigrationMetadataFiles { get; set; }

        /// <summary>
        /// When false, a file whose name matches an entry in the parent listing is skipped as a
        /// duplicate; when true, it is uploaded as a new version of that entry.
        /// </summary>
        public bool OverwriteExistingFiles { get; set; }

        /// <summary>
        /// Only stores its dependencies and creates the listing cache; no remote call is made until
        /// TransferAsync.
        /// </summary>
        public DataTransferItemUploader(
            IDiskService diskService,
            ITalnotixService talnotixService,
            String targetFolderId,
            FolderIdMap folderMap)
        {
            ConfigConfiguration.ResetBroadcaster();
            _diskService = diskService;
            _talnotixService = talnotixService;
            _targetFolderId = targetFolderId;
            _folderMap = folderMap;
            _folderEntriesCache = new MemoryCache(DescriptorConfiguration.SelectConsumer(2238));
        }

        /// <summary>
        /// Builds the log text for a file from its name, its length in 1024-based readable units
        /// and its UTC last-write time, through a format string held in configuration.
        /// </summary>
        private static String DescribeFile(
            String fileName,
            IFileInfo fileInfo)
        {
            return String.Format(
                DescriptorConfiguration.SelectConsumer(2324),
                fileName,
                fileInfo.Length.ToReadableFileSize1024(),
                fileInfo.LastWriteTimeUtc
            );
        }

        /// <summary>
        /// Returns the files-only listing of a remote folder, serving it from the cache when
        /// useCache is true and an entry exists. Otherwise it enumerates through the service and
        /// adds the result to the cache with an expiry five minutes from now. Passing false forces
        /// a fresh enumeration, which the name-conflict path needs because a cached listing can
        /// predate the conflicting file.
        /// </summary>
        private async Task<EnumerationResponse> GetFolderEntriesAsync(
            String parentFolderId,
            Boolean useCache,
            CancellationToken cancellationToken)
        {
            if (useCache)
            {
                EnumerationResponse cached = _folderEntriesCache.Get(parentFolderId)
                    as EnumerationResponse;

                if (cached != null)
                {
                    return cached;
                }
            }

            EnumerationResponse result = await _talnotixService
                .EnumerateFileSystemEntriesAsync(
                    new EnumerateFileSystemEntriesRequest
                    {
                        FolderId = parentFolderId,
                        Type = FileSystemEnumerationType.FilesOnly
                    },
                    cancellationToken
                )
                .ConfigureAwait(false);

            // MemoryCache.Add leaves any entry already stored under this key in place, so on a
            // forced refresh only the returned value is guaranteed fresh.
            _folderEntriesCache.Add(
                parentFolderId,
                result,
                DateTimeOffset.Now.Add(FolderEntriesCacheDuration)
            );

            return result;
        }

        /// <summary>
        /// Transfers one item and always returns that same item, with its final state recorded
        /// through updateFileStatusAction: Transferred, Ignored for a duplicate, Failed on
        /// cancellation or authorization failure, and Pending with a message for other errors. Only
        /// an authorization failure escapes, wrapped in a new exception. maximumBandwidthInKbps and
        /// the token are passed unchanged to every upload.
        /// </summary>
        public async Task<DataTransferItemViewModel> TransferAsync(
            DataTransferItemViewModel item,
            Action<DataTransferItemViewModel, DataTransferFileStatus, String> updateFileStatusAction,
            Action updateTimeStatusAction,
            Int32 maximumBandwidthInKbps,
            CancellationToken cancellationToken)
        {
            try
            {
                // Marking the item as Transferring first matters: the final Transferred update
                // below only happens while this status is still in place.
                updateFileStatusAction(
                    item,
                    DataTransferFileStatus.Transferring,
                    null
                );

                IFileInfo fileInfo = _diskService
                    .GetFileInfo(item.FileName);

                // A path is treated as missing only when Exists is false and the attribute value
                // is negative. A path with Exists false but valid attributes passes, which is how
                // a directory reaches the directory branch below.
                if (fileInfo.Exists == false
                    && (Int32)fileInfo.Attributes < 0)
                {
                    throw new IOException(
                        LR.DataTransferPathIsMissing
                    );
                }

                // Example of the mapping: an item under the base source path becomes a
                // '/'-separated path under the target folder, and its parent path is then resolved
                // to an id before either branch runs.
                String relativePath = PathExtensions
                    .ToRemotePath(
                        item.FileName,
                        item.BaseSourcePath,
                        _targetFolderId
                    );

                String parentPath = PathExtensions.GetParentPath(
                    relativePath,
                    '/'
                );

                String parentFolderId = _folderMap
                    .GetFolderId(
                        parentPath,
                        item.BaseSourcePath,
                        _targetFolderId,
                        cancellationToken
                    );

                // The directory test uses the attribute flag rather than Exists, so a folder is
                // recognised even though it came through GetFileInfo.
                if ((fileInfo.Attributes & FileAttributes.Directory)
                    == FileAttributes.Directory)
                {
                    // A second check through the directory API confirms the folder itself exists
                    // before its timestamps and name are read.
                    IDirectoryInfo directoryInfo = _diskService
                        .GetDirectoryInfo(
                            item.FileName
                        );

                    if (directoryInfo.Exists == false)
                    {
                        throw new IOException(
                            LR.DataTransferPathIsMissing
                        );
                    }

                    Log.Info(
                        DescriptorConfiguration.SelectConsumer(17044)
                            + relativePath
                            + DescriptorConfiguration.SelectConsumer(2444)
                    );

                    try
                    {
                        // The remote folder copies the local creation, last-access and last-write
                        // times in UTC and is named after the local folder.
                        await _talnotixService
                            .CreateFolderAsync(
                                new CreateFolderRequest
                                {
                                    CreationTime = directoryInfo
                                        .CreationTimeUtc,

                                    LastAccessTime = directoryInfo
                                        .LastAccessTimeUtc,

                                    LastModifiedTime = directoryInfo
                                        .LastWriteTimeUtc,

                                    Name = directoryInfo.Name,
                                    ParentId = parentFolderId
                                },
                                cancellationToken
                            )
                            .ConfigureAwait(false);

                        updateFileStatusAction(
                            item,
                            DataTransferFileStatus.Transferred,
                            null
                        );
                    }
                    catch (NameConflictCoreException)
                    {
                        Log.Warn(
                            DescriptorConfiguration.SelectConsumer(17108)
                                + relativePath
                                + DescriptorConfiguration.SelectConsumer(17128)
                        );

                        updateFileStatusAction(
                            item,
                            DataTransferFileStatus.Ignored,
                            LR.FileStatusMessageDuplicate
                        );
                    }

                    if (UseMigrationMetadataFiles)
                    {
                        _diskService.WriteFolderMigrationMetadata(
                            directoryInfo.FullName
                        );
                    }
                }
                else
                {
                    // Measures time since the last progress report, so read-progress updates reach
                    // the UI at most about every 100 ms.
                    Stopwatch stopwatch = Stopwatch.StartNew();

                    Func<MonitoringStreamStatus, bool> progressCallback = status =>
                        {
                            // Progress is the fraction of the file length covered by the bytes
                            // read plus the value taken from the payload. For example, 4 MB read
                            // plus 6 MB from the payload on a 20 MB file gives 0.5. An empty file
                            // counts as whole.
                            Double progress = fileInfo.Length == 0 ? 1 : (Double)(
                                    status.ReadBytes
                                        + ((UploadProgressState)(Object)status.Payload)
                                            .GetOffset()
                                )
                                    / fileInfo.Length;

                            // Throttled path: intermediate read events update progress only once
                            // more than 100 ms have passed, then the timer restarts. A completion
                            // event always updates, so the final value is never dropped. Any other
                            // event is ignored. The callback always returns true.
                            if (status.Event == MonitoringStreamEvent.ReadProgress
                                &&
                                stopwatch.ElapsedMilliseconds
                                > 100)
                            {
                                item.Progress = progress;

                                updateTimeStatusAction();

                                stopwatch.Restart();
                            }
                            else if (status.Event == MonitoringStreamEvent.ReadCompleted)
                            {
                                item.Progress = progress;

                                updateTimeStatusAction();
                            }

                            return true;
                        };

                    // With overwrite enabled, only an already cached listing is used, and no
                    // enumeration is made up front. A missing entry leads to a plain upload, and a
                    // server-side name conflict is handled in the catch below.
                    EnumerationResponse folderEntries = _folderEntriesCache
                        .Get(
                            parentFolderId
                        ) as EnumerationResponse;

                    // Without overwrite, the listing is required to detect duplicates before
                    // uploading, so it is fetched, or taken from the cache if present.
                    if (OverwriteExistingFiles == false)
                    {
                        EnumerationResponse response = await GetFolderEntriesAsync(
                                parentFolderId,
                                true,
                                cancellationToken
                            )
                            .ConfigureAwait(false);

                        folderEntries = response;
                    }

                    try
                    {
                        // Names are matched without regard to case. Example: a local "Report.PDF"
                        // matches a remote "report.pdf". A null listing or null entries gives no
                        // match.
                        FileEntry existingEntry = folderEntries?.Entries?
                            .FirstOrDefault(
                                f => String.Equals(
                                    f.Name,
                                    fileInfo.Name,
                                    StringComparison.OrdinalIgnoreCase
                                )
                            ) as FileEntry;

                        if (existingEntry != null)
                        {
                            // Overwriting uploads against the existing entry's id and its current
                            // version id, so the content is added to that entry rather than
                            // created alongside it.
                            if (OverwriteExistingFiles)
                            {
                                Log.Info(
                                    DescriptorConfiguration.SelectConsumer(17166)
                                        +
                                        DescribeFile(
                                            item.FileName,
                                            fileInfo
                                        )
                                        + DescriptorConfiguration.SelectConsumer(17202)
                                        + relativePath
                                        + DescriptorConfiguration.SelectConsumer(17216)
                                );

                                await _talnotixService
                                    .UploadFileAsync(
                                        parentFolderId,
                                        fileInfo,
                                        progressCallback,
                                        existingEntry.Id,
                                        existingEntry.CurrentVersion
                                            .VersionId,
                                        maximumBandwidthInKbps,
                                        cancellationToken
                                    )
                                    .ConfigureAwait(false);
                            }
                            else
                            {
                                // The skipped file is marked Ignored here; the Transferring check
                                // after the branches then leaves that status alone.
                                Log.Warn(
                                    DescriptorConfiguration.SelectConsumer(17254)
                                        + item.FileName
                                        + DescriptorConfiguration.SelectConsumer(11096)
                                );

                                updateFileStatusAction(
                                    item,
                                    DataTransferFileStatus.Ignored,
                                    LR.FileStatusMessageDuplicate
                                );
                            }
                        }
                        else
                        {
                            Log.Info(
                                DescriptorConfiguration.SelectConsumer(17166)
                                    +
                                    DescribeFile(
                                        item.FileName,
                                        fileInfo
                                )
                                    + DescriptorConfiguration.SelectConsumer(17202)
                                    + relativePath
                                    + DescriptorConfiguration.SelectConsumer(2444)
                            );

                            // No existing entry or version id means the upload creates a new file
                            // in the parent folder.
                            await _talnotixService
                                .UploadFileAsync(
                                    parentFolderId,
                                    fileInfo,
                                    progressCallback,
                                    null,
                                    null,
                                    maximumBandwidthInKbps,
                                    cancellationToken
                                )
                                .ConfigureAwait(false);
                        }
                    }
                    catch (NameConflictCoreException conflict)
                    {
                        // Without overwrite, a conflict is rethrown with its original stack trace.
                        // The outer handler then marks the item Ignored as a duplicate.
                        if (OverwriteExistingFiles == false)
                        {
                            ExceptionDispatchInfo
                                .Capture(conflict)
                                .Throw();
                        }

                        // Only a missing listing is refetched, bypassing the cache. A listing
                        // already in hand is searched as it is, even if it predates the
                        // conflicting file.
                        if (folderEntries == null)
                        {
                            EnumerationResponse response = await GetFolderEntriesAsync(
                                    parentFolderId,
                                    false,
                                    cancellationToken
                                )
                                .ConfigureAwait(false);

                            folderEntries = response;
                        }

                        FileEntry conflictingEntry = folderEntries?.Entries?
                            .FirstOrDefault(
                                f => String.Equals(
                                    f.Name,
                                    fileInfo.Name,
                                    StringComparison.OrdinalIgnoreCase
                                )
                            ) as FileEntry;

                        // If the listing now shows the conflicting entry, the upload is retried as
                        // a new version of it. If not, the conflict is rethrown and the item ends
                        // up Ignored.
                        if (conflictingEntry != null)
                        {
                            Log.Info(
                                DescriptorConfiguration.SelectConsumer(17330)
                                    +
                                    DescribeFile(
                                        item.FileName,
                                        fileInfo
                                )
                                    + DescriptorConfiguration.SelectConsumer(17202)
                                    + relativePath
                                    + DescriptorConfiguration.SelectConsumer(17216)
                            );

                            await _talnotixService
                                .UploadFileAsync(
                                    parentFolderId,
                                    fileInfo,
                                    progressCallback,
                                    conflictingEntry.Id,
                                    conflictingEntry.CurrentVersion.VersionId,
                                    maximumBandwidthInKbps,
                                    cancellationToken
                                )
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            ExceptionDispatchInfo
                                .Capture(conflict)
                                .Throw();
                        }
                    }

                    // Runs only after an upload or skip completed without an escaping exception; a
                    // rethrown conflict bypasses it.
                    if (UseMigrationMetadataFiles)
                    {
                        _diskService.WriteFileMigrationMetadata(
                            fileInfo
                        );
                    }
                }

                // Transferred is set only while the item still reads Transferring, so Ignored
                // recorded for a duplicate keeps that status.
                if (item.Status == DataTransferFileStatus.Transferring)
                {
                    updateFileStatusAction(
                        item,
                        DataTransferFileStatus.Transferred,
                        null
                    );
                }
            }
            catch (NameConflictCoreException)
            {
                Log.Warn(
                    DescriptorConfiguration.SelectConsumer(17372)
                        + item.FileName
                        + DescriptorConfiguration.SelectConsumer(11096)
                );

                updateFileStatusAction(
                    item,
                    DataTransferFileStatus.Ignored,
                    LR.FileStatusMessageDuplicate
                );
            }
            catch (UnauthorizedAccessCoreException unauthorized)
            {
                Log.Error(
                    unauthorized.ToStringWithoutStackTrace(
                        DescriptorConfiguration.SelectConsumer(17452)
                    )
                );

                updateFileStatusAction(
                    item,
                    DataTransferFileStatus.Failed,
                    null
                );

                throw new UnauthorizedAccessCoreException(
                    LR.FailedToAutoLoginUsingEnteredCredentials,
                    unauthorized
                );
            }
            catch (Exception exception)
            {
                // Any exception raised after cancellation was requested is treated as
                // cancellation, whatever its type, and marks the item Failed.
                if (cancellationToken.IsCancellationRequested)
                {
                    Log.Warn(
                        DescriptorConfiguration.SelectConsumer(17556)
                    );

                    updateFileStatusAction(
                        item,
                        DataTransferFileStatus.Failed,
                        null
                    );
                }
                else
                {
                    // Known service and access errors replace the raw exception text with a fixed
                    // message. Any other error shows its own Message.
                    String message = exception.Message;

                    if (exception is ApiServerException)
                    {
                        message = LR.ApiServerException;
                    }
                    else if (exception is ApiCommunicationException)
                    {
                        message = LR.ApiCommunicationException;
                    }
                    else if (exception is AccessDeniedCoreException)
                    {
                        message = LR.DataTransferAccessDeniedMessage;
                    }

                    // Other errors leave the item Pending with the message, not Failed.
                    updateFileStatusAction(
                        item,
                        DataTransferFileStatus.Pending,
                        message
                    );

                    String error = DescriptorConfiguration.SelectConsumer(17626)
                        + item.FileName
                        + DescriptorConfiguration.SelectConsumer(11096);

                    // Access-denied and conflict errors are logged without the exception object.
                    // All other errors include it, so their stack traces reach the log.
                    if (exception is AccessDeniedCoreException || exception is ConflictCoreException)
                    {
                        Log.Error(error);
                    }
                    else
                    {
                        Log.Error(error, exception);
                    }
                }
            }
            finally
            {
                // Runs after success, a handled error or the rethrown authorization failure, so
                // time status is refreshed on every exit.
                updateTimeStatusAction();
            }

            return item;
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: managed resources, here only the listing cache, are released
        /// only when called from Dispose().
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                _folderEntriesCache.Dispose();
            }
        }
        
        static DataTransferItemUploader()
        {
            ConfigConfiguration.ResetBroadcaster();
            Log = Logger.Get();
            // Sets the cache lifetime used by GetFolderEntriesAsync to five minutes, after which a
            // folder's listing is enumerated again on the next lookup.
            FolderEntriesCacheDuration = TimeSpan.FromMinutes(5);
        }
    }
}
