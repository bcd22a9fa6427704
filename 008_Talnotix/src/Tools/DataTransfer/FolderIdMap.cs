/*
 * Resolves remote folder paths to service folder IDs, creating missing folders along the way and
 * caching each resolved ID. GetFolderId checks the cache first. It then walks the path's ancestors
 * from deepest to shallowest to find the nearest cached one, and resolves each deeper level in
 * turn using its parent's ID. Each level goes through GetOrCreateFolder, which looks the name up
 * under the parent, creates the folder if absent and looks it up again after a name conflict.
 * Concurrent callers share one creation per path through a map of pending lazy values, and a
 * failure is carried back to the thread that ran it through a thread-local slot.
 */
namespace Talnotix.Tools.DataTransfer
{
    using Talnotix.Common.Extensions;
    using Talnotix.Common.Log;
    using Talnotix.Core.Contracts;
    using Talnotix.Core.Contracts.Exceptions;
    using Talnotix.Core.Contracts.Model.Io;
    using Talnotix.Core.Contracts.Requests.Io;
    using Talnotix.Tools.DataTransfer.Contracts;
    using Talnotix.Tools.DataTransfer.Model;
    using Talnotix.Tools.DataTransfer.Utilities;
    using Talnotix.Tools.DataTransfer.Pools;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class FolderIdMap : IFolderIdMap
    {
        private static readonly ILog s_Log;

        private readonly IDiskService m_DiskService;
        private readonly ITalnotixService m_TalnotixService;
        private readonly bool m_UseMigrationMetadataFiles;
        /// <summary>
        /// Cache of resolved path-to-ID pairs. Keys compare case-insensitively, so paths that
        /// differ only in case share one ID. No code here removes entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_FolderIds;
        /// <summary>
        /// Holds in-flight resolutions keyed by path. An entry lives only while a level is being
        /// resolved, and is removed once its ID is cached or the attempt fails.
        /// </summary>
        private readonly ConcurrentDictionary<string, Lazy<string>> m_PendingFolderIds;
        /// <summary>
        /// Carries an exception from a Lazy factory to the thread that ran it, because the factory
        /// returns a marker string instead of throwing.
        /// </summary>
        private readonly ThreadLocal<Exception> m_FactoryException;

        public FolderIdMap(IDiskService diskService, ITalnotixService talnotixService, bool useMigrationMetadataFiles)
        {
            Database.ConfigConfiguration.ResetBroadcaster();

            m_FactoryException = new ThreadLocal<Exception>();

            m_DiskService = diskService;
            m_TalnotixService = talnotixService;
            m_UseMigrationMetadataFiles = useMigrationMetadataFiles;

            // Seeded with the root entry so the ancestor walk in GetFolderId has a cached starting
            // point.
            m_FolderIds =
                new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    [DescriptorConfiguration.SelectConsumer(2386)] = Core.Contracts.Constants.RootFolderId
                };
            m_PendingFolderIds =
                new ConcurrentDictionary<string, Lazy<string>>(StringComparer.OrdinalIgnoreCase);
        }

        internal async Task<string> FindChildFolderIdAsync(string parentId, string name, CancellationToken cancellationToken)
        {
            // Lists only folders under parentId and returns the ID of the first whose name matches
            // case-insensitively, or null when none matches.
            var response =
                await m_TalnotixService.EnumerateFileSystemEntriesAsync(
                    new EnumerateFileSystemEntriesRequest
                    {
                        FolderId = parentId,
                        Type = FileSystemEnumerationType.FolderOnly
                    }, cancellationToken);
            return response.Entries.FirstOrDefault(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        /// <summary>
        /// Returns the ID of the folder named after the last segment of remotePath under parentId,
        /// creating it if needed. Returns null if cancellation surfaces from a blocking wait as an
        /// AggregateException.
        /// </summary>
        internal string GetOrCreateFolder(string remotePath, string parentId, string localRoot, string remoteRoot, CancellationToken cancellationToken)
        {
            string directoryId = null;

            try
            {
                var folderName = remotePath.GetName();

                directoryId = FindChildFolderIdAsync(parentId, folderName, cancellationToken).Result;

                string localFolderPath = null;
                // Only paths under remoteRoot have a local counterpart. For any other path,
                // localFolderPath stays null and neither local timestamps nor migration metadata
                // are used.
                if (remotePath.StartsWith(remoteRoot, StringComparison.OrdinalIgnoreCase))
                {
                    localFolderPath = remotePath.ToLocalPath(localRoot, remoteRoot);
                }

                if (directoryId == null)
                {
                    var request =
                        new CreateFolderRequest
                        {
                            ParentId = parentId
                        };

                    if (localFolderPath != null)
                    {
                        // The name and timestamps come from the local directory, so the remote
                        // folder mirrors it.
                        var localFolderInfo = m_DiskService.GetDirectoryInfo(localFolderPath);

                        request.Name = localFolderInfo.Name;
                        request.CreationTime = localFolderInfo.CreationTimeUtc;
                        request.LastModifiedTime = localFolderInfo.LastWriteTimeUtc;
                        request.LastAccessTime = localFolderInfo.LastAccessTimeUtc;
                    }
                    else
                    {
                        // One timestamp is shared, so the creation, write and access times are
                        // equal.
                        var current = DateTime.UtcNow;
                        request.Name = folderName;
                        request.CreationTime = current;
                        request.LastModifiedTime = current;
                        request.LastAccessTime = current;
                    }

                    s_Log.Info(DescriptorConfiguration.SelectConsumer(2392) + remotePath + DescriptorConfiguration.SelectConsumer(2444));

                    try
                    {
                        // GetAwaiter().GetResult() rethrows the original exception rather than an
                        // AggregateException, which lets the NameConflictCoreException catch
                        // match. A conflict means another writer created the folder first.
                        directoryId = m_TalnotixService.CreateFolderAsync(request, cancellationToken).GetAwaiter().GetResult().Id;
                    }
                    catch (NameConflictCoreException) { /* No-op */ }
                }

                if (directoryId == null)
                {
                    // After a conflict directoryId is still null, so the lookup runs again to
                    // fetch the ID the other writer created.
                    directoryId = FindChildFolderIdAsync(parentId, folderName, cancellationToken).Result;
                }

                if (directoryId == null)
                {
                    // Reached when creation returned no ID and no folder of that name can be
                    // found.
                    throw new InvalidOperationException(DescriptorConfiguration.SelectConsumer(2456) + remotePath + DescriptorConfiguration.SelectConsumer(2512));
                }

                if (m_UseMigrationMetadataFiles && localFolderPath != null)
                {
                    // Metadata is written only after a valid ID has been obtained.
                    m_DiskService.WriteFolderMigrationMetadata(localFolderPath);
                }
            }
            catch (AggregateException ex) when (ex.IsOperationCancelledException())
            {
                // No-op
            }

            return directoryId;
        }

        /// <summary>
        /// Returns the cached ID at once when present; otherwise it fills in each missing level
        /// from the nearest cached ancestor down. Example: for /a/b/c with only /a cached, the scan
        /// stops at /a, then /a/b and /a/b/c are resolved in that order, each using the ID just
        /// stored for its parent.
        /// </summary>
        public string GetFolderId(string remotePath, string localRoot, string remoteRoot, CancellationToken cancellationToken)
        {
            if (m_FolderIds.TryGetValue(remotePath, out var folderId))
            {
                return folderId;
            }

            var folders = remotePath.GetAncestorPaths();
            var lastDepth = folders.Length - 1;
            // Scans from the deepest path upward and stops at the first cached one, leaving
            // lastDepth at its index.
            for (; lastDepth >= 0; lastDepth--)
            {
                string localPath = folders[lastDepth];

                if (m_FolderIds.ContainsKey(localPath))
                {
                    break;
                }
            }

            // If no ancestor is cached, lastDepth ends at -1 and idx - 1 reads folders[-1]; this
            // relies on the first entry of folders always matching the root key seeded in the
            // constructor.
            for (int idx = lastDepth + 1; idx < folders.Length; idx++)
            {
                var localParentFolder = folders[idx - 1];
                var localFolderPath = folders[idx];
                // The parent is cached at this point: either the scan found it, or the previous
                // iteration's GetOrAdd stored it.
                var parentFolderId = m_FolderIds[localParentFolder];

                // GetOrAdd may run its factory on several threads at once, so the factory funnels
                // them through a single Lazy per path in m_PendingFolderIds.
                m_FolderIds.GetOrAdd(
                    key         : localFolderPath,
                    valueFactory: k =>
                    {
                        // Loops until another caller's GetOrAdd has cached the path or
                        // cancellation is requested. A failed attempt clears the pending entry,
                        // and the next pass starts a fresh Lazy.
                        while (!cancellationToken.IsCancellationRequested
                               && !m_FolderIds.ContainsKey(localFolderPath))
                        {
                            // TryAdd keeps the first Lazy, so with ExecutionAndPublication one
                            // thread runs GetOrCreateFolder for the path while the others block on
                            // Value.
                            m_PendingFolderIds.TryAdd(
                                key         : localFolderPath,
                                value       : new Lazy<string>(
                                    valueFactory: () =>
                                    {
                                        try
                                        {
                                            return GetOrCreateFolder(
                                                       localFolderPath,
                                                       parentFolderId,
                                                       localRoot,
                                                       remoteRoot,
                                                       cancellationToken);
                                        }
                                        catch (Exception ex)
                                        {
                                            // Errors are logged and turned into the marker string,
                                            // so the Lazy does not cache an exception. The real
                                            // exception is parked in m_FactoryException for this
                                            // thread.
                                            s_Log.Error(
                                                DescriptorConfiguration.SelectConsumer(17706) + localFolderPath + DescriptorConfiguration.SelectConsumer(11096),
                                                ex);
                                            m_FactoryException.Value = ex.UnwrapAggregatedException();
                                            return DescriptorConfiguration.SelectConsumer(17676);
                                        }
                                    },
                                    mode: LazyThreadSafetyMode.ExecutionAndPublication));

                            if (m_PendingFolderIds.TryGetValue(localFolderPath, out var current))
                            {
                                // A null value (from cancellation) or the marker value means the
                                // attempt produced no ID.
                                if (current?.Value != null
                                    && !current.Value.Equals(DescriptorConfiguration.SelectConsumer(17676), StringComparison.Ordinal))
                                {
                                    return current.Value;
                                }

                                // Removing the pending entry lets the next loop pass retry. Only
                                // the thread that ran the factory finds a stored exception and
                                // rethrows it; threads that merely waited find none and try again.
                                m_PendingFolderIds.TryRemove(localFolderPath, out _);
                                var localException = m_FactoryException.Value;
                                if (localException != null)
                                {
                                    m_FactoryException.Value = null;
                                    localException.Throw();
                                }
                            }
                        }

                        // Cancellation is reported as OperationCanceledException, so GetOrAdd
                        // stores no ID for this path.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }

                        // Reached when another caller already cached the ID, which ends the loop.
                        return m_FolderIds[localFolderPath];
                    });

                // Once the ID is in m_FolderIds, the pending entry is no longer needed.
                m_PendingFolderIds.TryRemove(localFolderPath, out _);
            }

            // By now every level down to remotePath has been cached, or an exception has already
            // left the loop.
            return m_FolderIds[remotePath];
        }

        /// <summary>
        /// Sets s_Log once, shared by all instances.
        /// </summary>
        static FolderIdMap()
        {
            Database.ConfigConfiguration.ResetBroadcaster();

            s_Log = Logger.Get();
        }
    }
}
