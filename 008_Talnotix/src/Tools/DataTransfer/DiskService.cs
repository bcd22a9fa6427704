/*
 * Scans directory trees for a data transfer, filtering files by include and exclude regular
 * expressions and an optional time cutoff, and reads and writes hidden marker files that record
 * what was already handled. ScanDirectoriesAsync walks each root through ScanDirectoryAsync. That
 * method skips folders matching the excluded-folder pattern and lists subfolders and files,
 * retrying on IOException. It then passes each folder's results to a caller callback, and a true
 * result from the callback lets the walk continue depth-first. When skipping is requested, a valid
 * folder marker clears the folder's include flag, and GetFilesAsync then drops files whose marker
 * still matches their length and timestamps. Enumeration errors go through WrapAccessException and
 * HandleScanException, which report to a caller handler and rethrow only fatal ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Talnotix.Common.Extensions;
using Talnotix.Common.Log;
using Talnotix.Core.Contracts.Exceptions;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Pools;
using Talnotix.Tools.DataTransfer.Properties;

namespace Talnotix.Tools.DataTransfer
{
    internal class DiskService : IDiskService
    {
        private static readonly ILog s_Log = Logger.Get();


        /// <summary>
        /// Case-insensitive pattern matched against each folder's full path; a match skips that
        /// folder and its whole subtree. Stays null when no pattern was given.
        /// </summary>
        private readonly Regex m_ExcludedFolderRegex;

        /// <summary>
        /// Shared empty result used when subfolders are not listed, so callers never see null.
        /// </summary>
        private static readonly IDirectoryInfo[] s_NoDirectories = new IDirectoryInfo[0];
        

        public DiskService(string config)
        {
            // A null or whitespace pattern turns off folder exclusion. A malformed pattern makes
            // the Regex constructor throw here.
            if (!string.IsNullOrWhiteSpace(config))
            {
                m_ExcludedFolderRegex = new Regex(config, RegexOptions.IgnoreCase);
            }
        }

        public IDirectoryInfo[] GetDriveRootDirectories()
        {
            // Includes every drive that DriveInfo.GetDrives reports, with no check of whether it
            // is ready.
            return DriveInfo.GetDrives().Select(d => (IDirectoryInfo)new SourceDirectoryInfo(d.RootDirectory)).ToArray();
        }

        public virtual IFileInfo GetFileInfo(string reference)
        {
            return new SourceFileInfo(reference);
        }

        public virtual IDirectoryInfo GetDirectoryInfo(string v)
        {
            return new SourceDirectoryInfo(v);
        }

        public virtual IDirectoryInfo[] GetDirectories(IDirectoryInfo value)
        {
            return value.EnumerateDirectories("*");
        }

        /// <summary>
        /// Makes three attempts in all, sleeping 500 ms after each of the first two failures.
        /// attemptsLeft goes 2, 1, 0, and the third IOException is rethrown. Subclasses such as
        /// DirectoryNotFoundException are retried too.
        /// </summary>
        private static T RetryOnIOException<T>(Func<T> key)
        {
            var attemptsLeft = 3;
            while (true)
            {
                try
                {
                    attemptsLeft--;
                    return key.Invoke();
                }
                catch (IOException)
                {
                    if (attemptsLeft <= 0)
                        throw;

                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                }
            }
        }

        /// <summary>
        /// Only these four kinds count as non-fatal. Any other exception, including a general
        /// IOException or CoreException, is fatal.
        /// </summary>
        private static bool IsFatal(Exception res)
        {
            return !(res is PathTooLongException)
                   && !(res is DirectoryNotFoundException)
                   && !(res is FileNotFoundException)
                   && !(res is UnauthorizedAccessException);
        }

        private static Exception WrapAccessException(string config, Exception ivk)
        {
            Exception a;
            // Only access errors and fatal IOExceptions are probed. Missing paths and over-long
            // paths are returned unchanged.
            if (ivk is UnauthorizedAccessException || ivk is IOException && IsFatal(ivk))
            {
                try
                {
                    // Reading the folder's ACL decides the wrapping. If the read succeeds, the
                    // original error stands. A failed read is reported as an access or IO error
                    // that keeps the original as its inner exception.
                    new DirectoryInfo(config).GetAccessControl();
                    a = ivk;
                }
                catch (UnauthorizedAccessException ex)
                {
                    a = new UnauthorizedAccessException(ex.Message, ivk);
                }
                catch (Exception ex)
                {
                    a = new IOException(ex.Message, ivk);
                }
            }
            else
            {
                return ivk;
            }
            return a;
        }

        private static string RemoveDriveLetter(string asset)
        {
            // Strings shorter than three characters, such as "C:", are returned unchanged.
            if (string.IsNullOrEmpty(asset) || asset.Length < 3)
                return asset;

            if (asset[1] != ':')
                return asset;

            // For example, "D:\Data" becomes "\Data", so marker content compares equal whatever
            // drive letter the path was read under.
            return asset.Substring(2);
        }

        private static string GetFolderMetadataPath(string param)
        {
            return param + DescriptorConfiguration.SelectConsumer(13402);
        }

        private static string GetFileMetadataPath(string def)
        {
            return def + DescriptorConfiguration.SelectConsumer(13426);
        }

        public bool HasValidFolderMigrationMetadata(string info)
        {
            var b = GetFolderMetadataPath(info);
            // A missing marker gives null and so counts as invalid. Read errors propagate to the
            // caller.
            var c = File.Exists(b) ? RemoveDriveLetter(File.ReadAllText(b, Encoding.UTF8)) : null;

            // Valid only when the stored path matches the folder's path, ignoring the drive letter
            // and case.
            return c != null && c.Equals(RemoveDriveLetter(info), StringComparison.OrdinalIgnoreCase);
        }

        private static void IgnorePathTooLong(string v, Action attr)
        {
            try
            {
                attr.Invoke();
            }
            catch (PathTooLongException ex)
            {
                s_Log.Warn(DescriptorConfiguration.SelectConsumer(13446) + v + DescriptorConfiguration.SelectConsumer(11096), ex);
            }
        }

        public void WriteFolderMigrationMetadata(string def)
        {
            var c = GetFolderMetadataPath(def);

            IgnorePathTooLong(c, WriteFolderMetadata);
            
            void WriteFolderMetadata()
            {
                // OpenOrCreate keeps any existing content, so SetLength(0) is needed to avoid
                // leftover bytes when the new path is shorter.
                using (var a = File.Open(c, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                {
                    a.SetLength(0);
                    var data = Encoding.UTF8.GetBytes(RemoveDriveLetter(def));
                    a.Write(data, 0, data.Length);
                }
                File.SetAttributes(c, FileAttributes.Hidden | FileAttributes.Archive);
            }
        }

        public bool HasValidFileMigrationMetadata(IFileInfo info, IFileInfo ivk)
        {
            // An absent or empty marker is invalid, which avoids parsing an empty string.
            if (!ivk.Exists || ivk.Length < 1) return false;

            // The marker holds the data file's length as text; content that does not parse throws
            // here.
            var b = Convert.ToInt64(File.ReadAllText(ivk.FullName, Encoding.UTF8));

            // The marker's own timestamps were copied from the data file when the marker was
            // written. Any later change to size, creation time or write time therefore makes the
            // marker stale.
            return info.Length == b && ivk.CreationTimeUtc == info.CreationTimeUtc && ivk.LastWriteTimeUtc == info.LastWriteTimeUtc;
        }

        public void WriteFileMigrationMetadata(IFileInfo item)
        {
            var c = GetFileMetadataPath(item.FullName);

            IgnorePathTooLong(c, WriteFileMetadata);
            
            void WriteFileMetadata()
            {
                using (var a = File.Open(c, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                {
                    a.SetLength(0);
                    var data = Encoding.UTF8.GetBytes(item.Length.ToString());
                    a.Write(data, 0, data.Length);
                }
                // Copying the timestamps onto the marker is what HasValidFileMigrationMetadata
                // later compares. Setting them after the stream is closed keeps the write from
                // overwriting LastWriteTime.
                File.SetCreationTimeUtc(c, item.CreationTimeUtc);
                File.SetLastWriteTimeUtc(c, item.LastWriteTimeUtc);
                File.SetAttributes(c, FileAttributes.Hidden | FileAttributes.Archive);
            }
        }

        /// <summary>
        /// The handler is always called first; the error is rethrown afterwards only when
        /// IsFatal treats it as fatal.
        /// </summary>
        private static void HandleScanException(IDirectoryInfo param, Exception visitor, Action<IDirectoryInfo, Exception, string> util)
        {
            string text;
            if (visitor is UnauthorizedAccessException)
            {
                // Access errors and CoreException get a message meant for the handler, and
                // anything else gets the generic IO message. All three reach the handler before
                // the fatal check.
                text = string.Format(LR.ScanAccessDeniedExceptionMessageFormat, param.FullName);
            }
            else if (visitor is CoreException)
            {
                text = visitor.Message;
            }
            else
            {
                text = string.Format(LR.ScanIoExceptionMessageFormat, param.FullName);
            }
            util(param, visitor, text);
            if (IsFatal(visitor))
            {
                visitor.Throw();
            }
        }

        private async Task<IFileInfo[]> GetFilesAsync(IDirectoryInfo instance, string ord, string res, bool wantpol2, bool isvisitor3, DateTime? connection4, CancellationToken selection5)
        {
            // GetFilesAsync arguments map as: wantpol2 is the caller's skip-already-transferred
            // flag, isvisitor3 is the folder's include flag. When skipping is off, or the whole
            // folder is to be included, every filtered file is returned without consulting
            // markers.
            var fileInfos = await Task<IFileInfo[]>.Run(() => RetryOnIOException(() => instance.EnumerateFiles("*")), selection5);

            // Each file must match the include pattern and must not match the exclude pattern.
            // With a cutoff, its creation or last write time must also be later than the cutoff.
            // The Regex objects are rebuilt for every file.
            fileInfos = fileInfos.Where(fileInfo => new Regex(ord, RegexOptions.IgnoreCase).IsMatch(fileInfo.Name) && !new Regex(res, RegexOptions.IgnoreCase).IsMatch(fileInfo.Name) && (!connection4.HasValue || fileInfo.CreationTimeUtc > connection4 || fileInfo.LastWriteTimeUtc > connection4)).ToArray();

            var g = fileInfos.Where(IsNotMetadata);

            if (!wantpol2 || isvisitor3)
            {
                fileInfos = g.ToArray();
            }
            else
            {
                // Markers are looked up only among files that passed the filters above, so a
                // marker whose own name fails the patterns or the cutoff is not found.
                var dict = fileInfos.Where(IsFileMetadata).ToDictionary(fi => fi.Name);

                fileInfos = g.Where(fi =>
                    {
                        try
                        {
                            var path = GetFileMetadataPath(fi.Name);
                            if (dict.ContainsKey(path))
                            {
                                var metaFile = dict[path];
                                if (HasValidFileMigrationMetadata(fi, metaFile))
                                {
                                    return false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            s_Log.Warn(ex.ToStringWithoutStackTrace(DescriptorConfiguration.SelectConsumer(19946) + fi.FullName + DescriptorConfiguration.SelectConsumer(11096)));
                        }
                        return true;
                    }).ToArray();
            }
            return fileInfos;
        }

        public async Task ScanDirectoriesAsync(IDirectoryInfo[] task, string map, string util, Func<IDirectoryInfo, IFileInfo[], IDirectoryInfo[], bool> def2, bool movevis3, DateTime? ivk4, Action<IDirectoryInfo, Exception, string> config5, CancellationToken token6)
        {
            var directories = task;
            // Roots are scanned one after another, each finished before the next starts.
            // Cancellation or a fatal error in one root stops the rest.
            foreach (var directory in directories)
            {
                await ScanDirectoryAsync(directory, map, util, def2, movevis3, ivk4, config5, token6);
            }
        }

        internal static bool IsFileMetadata(IFileInfo instance)
        {
            return instance.Name.EndsWith(DescriptorConfiguration.SelectConsumer(13426), StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsNotMetadata(IFileInfo last)
        {
            // Hides both kinds of marker from results. IsFileMetadata matches only the per-file
            // suffix.
            return !last.Name.EndsWith(DescriptorConfiguration.SelectConsumer(13426), StringComparison.OrdinalIgnoreCase)
                   && !last.Name.EndsWith(DescriptorConfiguration.SelectConsumer(13402), StringComparison.OrdinalIgnoreCase);
        }



        private async Task ScanDirectoryAsync(IDirectoryInfo item, string selection, string role, Func<IDirectoryInfo, IFileInfo[], IDirectoryInfo[], bool> var12, bool iscont3, DateTime? first4, Action<IDirectoryInfo, Exception, string> first5, CancellationToken cfg6)
        {
            var currentDirectoryFullName = item.FullName;

            // With skipping off, the folder is always included. With skipping on, it starts
            // excluded and only the folder-marker check below can include it.
            var include = !iscont3;

            if (m_ExcludedFolderRegex != null && m_ExcludedFolderRegex.IsMatch(currentDirectoryFullName))
            {
                s_Log.Info(DescriptorConfiguration.SelectConsumer(20056) + currentDirectoryFullName + DescriptorConfiguration.SelectConsumer(11096));
                return;
            }

            // Cancellation raised here is not caught below and ends the whole scan.
            cfg6.ThrowIfCancellationRequested();

            IDirectoryInfo[] directories = s_NoDirectories;
            // When subfolders are not listed, the folder marker is never checked either. With
            // skipping on, include then stays false and file markers alone decide.
            if (item.IncludeSubdirectories)
            {
                try
                {
                    directories = await Task<IDirectoryInfo[]>.Run(() => RetryOnIOException(() => item.EnumerateDirectories("*")), cfg6) ?? s_NoDirectories;
                }
                catch (DirectoryNotFoundException)
                {
                    s_Log.Warn(DescriptorConfiguration.SelectConsumer(20198) + currentDirectoryFullName + DescriptorConfiguration.SelectConsumer(11096));
                    return;
                }
                catch (OperationCanceledException)
                {
                    s_Log.Warn(DescriptorConfiguration.SelectConsumer(20296));
                    return;
                }
                catch (Exception ex)
                {
                    ex = WrapAccessException(currentDirectoryFullName, ex);
                    HandleScanException(item, ex, first5);
                    return;
                }

                try
                {
                    if (iscont3)
                    {
                        include = !HasValidFolderMigrationMetadata(currentDirectoryFullName);
                    }
                }
                catch (FileNotFoundException)
                {
                    // Any other marker error is only logged, leaving include false, so per-file
                    // markers decide.
                    include = true;
                }
                catch
                {
                    s_Log.Warn(DescriptorConfiguration.SelectConsumer(20362) + currentDirectoryFullName + DescriptorConfiguration.SelectConsumer(11096));
                }
            }

            IFileInfo[] fi;
            try
            {
                // iscont3 and include become GetFilesAsync's skip flag and whole-folder flag.
                fi = await GetFilesAsync(item, selection, role, iscont3, include, first4, cfg6);
            }
            catch (DirectoryNotFoundException)
            {
                s_Log.Warn(DescriptorConfiguration.SelectConsumer(20198) + currentDirectoryFullName + DescriptorConfiguration.SelectConsumer(11096));
                return;
            }
            catch (FileNotFoundException)
            {
                s_Log.Warn(DescriptorConfiguration.SelectConsumer(20470) + currentDirectoryFullName + DescriptorConfiguration.SelectConsumer(11096));
                return;
            }
            catch (OperationCanceledException)
            {
                s_Log.Warn(DescriptorConfiguration.SelectConsumer(20572));
                return;
            }
            catch (Exception ex)
            {
                ex = WrapAccessException(currentDirectoryFullName, ex);
                HandleScanException(item, ex, first5);
                return;
            }

            // The callback is skipped only for a folder that is excluded and has no files or
            // subfolders, for example one with a valid marker, nothing new and no children. A
            // false return from the callback prunes this subtree.
            if ((include || fi.Length > 0 || directories.Length > 0) && var12.Invoke(item, fi, directories))
            {
                foreach (var directory in directories)
                {
                    // Children are scanned sequentially, depth-first, with the same filters,
                    // handler and token.
                    await ScanDirectoryAsync(directory, selection, role, var12, iscont3, first4, first5, cfg6);
                }
            }
        }
    }
}
