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
        private static readonly ILog _HelperDecorator;

        private readonly IDiskService stubDecorator;
        private readonly ITalnotixService _DescriptorDecorator;
        private readonly bool propertyDecorator;
        private readonly ConcurrentDictionary<string, string> tokenizerDecorator;
        private readonly ConcurrentDictionary<string, Lazy<string>> systemDecorator;
        private readonly ThreadLocal<Exception> itemDecorator;

        public FolderIdMap(IDiskService asset, ITalnotixService ord, bool doproc)
        {
            Database.ConfigConfiguration.ResetBroadcaster();

            itemDecorator = new ThreadLocal<Exception>();

            stubDecorator = asset;
            _DescriptorDecorator = ord;
            propertyDecorator = doproc;

            // The root path is seeded with the root folder ID, so every walk up a path has a known
            // place to stop.
            tokenizerDecorator =
                new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    [DescriptorConfiguration.SelectConsumer(2386)] = Core.Contracts.Constants.RootFolderId
                };
            systemDecorator =
                new ConcurrentDictionary<string, Lazy<string>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the ID of the child folder whose name matches, ignoring case, or null if there
        /// is none.
        /// </summary>
        internal async Task<string> DisableIssuer(string info, string cfg, CancellationToken state)
        {
            var response =
                await _DescriptorDecorator.EnumerateFileSystemEntriesAsync(
                    new EnumerateFileSystemEntriesRequest
                    {
                        FolderId = info,
                        Type = FileSystemEnumerationType.FolderOnly
                    }, state);
            return response.Entries.FirstOrDefault(e => e.Name.Equals(cfg, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        internal string QueryIssuer(string config, string visitor, string c, string result2, CancellationToken map3)
        {
            string directoryId = null;

            try
            {
                var folderName = config.DefineDecorator();

                directoryId = DisableIssuer(visitor, folderName, map3).Result;

                string localFolderPath = null;
                // Local timestamps are copied only when the path lies under the local root;
                // otherwise the folder gets the current UTC time.
                if (config.StartsWith(result2, StringComparison.OrdinalIgnoreCase))
                {
                    localFolderPath = config.WriteDecorator(c, result2);
                }

                if (directoryId == null)
                {
                    var request =
                        new CreateFolderRequest
                        {
                            ParentId = visitor
                        };

                    if (localFolderPath != null)
                    {
                        var localFolderInfo = stubDecorator.GetDirectoryInfo(localFolderPath);

                        request.Name = localFolderInfo.Name;
                        request.CreationTime = localFolderInfo.CreationTimeUtc;
                        request.LastModifiedTime = localFolderInfo.LastWriteTimeUtc;
                        request.LastAccessTime = localFolderInfo.LastAccessTimeUtc;
                    }
                    else
                    {
                        var current = DateTime.UtcNow;
                        request.Name = folderName;
                        request.CreationTime = current;
                        request.LastModifiedTime = current;
                        request.LastAccessTime = current;
                    }

                    _HelperDecorator.Info(DescriptorConfiguration.SelectConsumer(2392) + config + DescriptorConfiguration.SelectConsumer(2444));

                    try
                    {
                        // A name conflict means another writer created the same folder between the
                        // lookup and this call; that case is ignored and the ID is read again
                        // below.
                        directoryId = _DescriptorDecorator.CreateFolderAsync(request, map3).GetAwaiter().GetResult().Id;
                    }
                    catch (NameConflictCoreException) { /* No-op */ }
                }

                if (directoryId == null)
                {
                    directoryId = DisableIssuer(visitor, folderName, map3).Result;
                }

                if (directoryId == null)
                {
                    throw new InvalidOperationException(DescriptorConfiguration.SelectConsumer(2456) + config + DescriptorConfiguration.SelectConsumer(2512));
                }

                if (propertyDecorator && localFolderPath != null)
                {
                    // Metadata is written only after the remote folder ID is confirmed, so a
                    // failed create leaves no local mark.
                    stubDecorator.WriteFolderMigrationMetadata(localFolderPath);
                }
            }
            catch (AggregateException lf) when (lf.IsOperationCancelledException())
            {
                // No-op
            }

            return directoryId;
        }

        public string CalcConfiguration(string param, string pred, string tag, CancellationToken instance2)
        {
            if (tokenizerDecorator.TryGetValue(param, out var ret2))
            {
                return ret2;
            }

            // Walk back from the deepest ancestor to the nearest one already cached, then create
            // only the missing levels from there down. Each level needs its parent's ID, so the
            // order is top-down.
            var folders = param.RunDecorator();
            var lastDepth2 = folders.Length - 1;
            for (; lastDepth2 >= 0; lastDepth2--)
            {
                string localPath = folders[lastDepth2];

                if (tokenizerDecorator.ContainsKey(localPath))
                {
                    break;
                }
            }

            // If no ancestor is cached, lastDepth2 ends at -1 and idx - 1 reads folders[-1]; this
            // relies on the first entry of folders always matching the root key seeded in the
            // constructor.
            for (int idx = lastDepth2 + 1; idx < folders.Length; idx++)
            {
                var localParentFolder = folders[idx - 1];
                var localFolderPath = folders[idx];
                var parentFolderId = tokenizerDecorator[localParentFolder];

                // GetOrAdd can run this factory on several threads at once for the same path; the
                // inner Lazy, not GetOrAdd, is what makes sure the remote folder is looked up or
                // created once.
                tokenizerDecorator.GetOrAdd(
                    key         : localFolderPath,
                    valueFactory: k =>
                    {
                        // The loop retries after a failed attempt has been removed, so a later
                        // caller gets a fresh Lazy instead of a cached failure. It ends on
                        // cancellation or once another thread has stored the path.
                        while (!instance2.IsCancellationRequested
                               && !tokenizerDecorator.ContainsKey(localFolderPath))
                        {
                            // Only the first TryAdd wins; every racing thread then reads that same
                            // Lazy below. ExecutionAndPublication runs the factory once and makes
                            // the others wait for its result.
                            systemDecorator.TryAdd(
                                key         : localFolderPath,
                                value       : new Lazy<string>(
                                    valueFactory: () =>
                                    {
                                        try
                                        {
                                            return QueryIssuer(
                                                       localFolderPath,
                                                       parentFolderId,
                                                       pred,
                                                       tag,
                                                       instance2);
                                        }
                                        catch (Exception lf)
                                        {
                                            _HelperDecorator.Error(
                                                DescriptorConfiguration.SelectConsumer(17706) + localFolderPath + DescriptorConfiguration.SelectConsumer(11096),
                                                lf);
                                            // The exception is kept per thread, so only the thread
                                            // that ran the factory rethrows it; threads that only
                                            // waited see the marker value, drop the entry and try
                                            // again.
                                            itemDecorator.Value = lf.UnwrapAggregatedException();
                                            // A marker string stands for failure instead of
                                            // throwing, so Lazy does not cache an exception for
                                            // every later reader.
                                            return DescriptorConfiguration.SelectConsumer(17676);
                                        }
                                    },
                                    mode: LazyThreadSafetyMode.ExecutionAndPublication));

                            if (systemDecorator.TryGetValue(localFolderPath, out var current))
                            {
                                if (current?.Value != null
                                    && !current.Value.Equals(DescriptorConfiguration.SelectConsumer(17676), StringComparison.Ordinal))
                                {
                                    return current.Value;
                                }

                                // The failed or null entry is dropped so the next pass of the loop
                                // builds a new Lazy.
                                systemDecorator.TryRemove(localFolderPath, out _);
                                var localException = itemDecorator.Value;
                                if (localException != null)
                                {
                                    itemDecorator.Value = null;
                                    localException.Throw();
                                }
                            }
                        }

                        if (instance2.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }

                        return tokenizerDecorator[localFolderPath];
                    });

                // Once the ID sits in the main cache the Lazy is no longer needed; removing it
                // keeps the second dictionary from growing with every folder.
                systemDecorator.TryRemove(localFolderPath, out _);
            }

            return tokenizerDecorator[param];
        }

        static FolderIdMap()
        {
            Database.ConfigConfiguration.ResetBroadcaster();

            _HelperDecorator = Logger.Get();
        }
    }
}
