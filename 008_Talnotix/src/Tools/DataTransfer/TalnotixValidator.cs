/*
 * Checks source files and folders against size, path-length, depth, count and naming limits,
 * returning the kind of problem found or null when none applies. CheckIfFileHasProblems and
 * CheckIfFolderHasProblems run the individual tests in a fixed order and return at the first
 * failure, so an entry that breaks several limits reports only the earliest. The folder path and
 * depth checks map local paths to remote paths with PathExtensions.ToRemotePath using
 * DestinationPath, which the parameterless constructor leaves unset. GetProblemDescription builds
 * a message for a problem kind from the current limits.
 */
using System;
using Talnotix.Tools.DataTransfer.Utilities;
using System.Linq;
using Talnotix.Common.Extensions;
using Talnotix.Common.Log;
using Talnotix.Core.Contracts.Utilities;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Properties;


namespace Talnotix.Tools.DataTransfer
{
    internal class TalnotixValidator : ITalnotixValidator
    {
        private static readonly ILog Logger = Talnotix.Common.Log.Logger.Get();


        public long MaximumFileSize { get; set; }

        public int MaximumPathLength { get; set; }

        public int MaximumTreeDepth { get; set; }

        public int MaximumTotalFoldersCount { get; set; }

        public int MaximumTotalFilesCount { get; set; }


        public string DestinationPath { get; set; }


        public TalnotixValidator()
        {
            MaximumFileSize = 10737418240; // 10 GiB

            MaximumPathLength = 255;
            MaximumTreeDepth = 30;

            MaximumTotalFoldersCount = 1000;
            MaximumTotalFilesCount = 10000;
        }

        /// <summary>
        /// The other limits get the same defaults as the parameterless constructor, and
        /// maximumFileSize replaces the 10 GiB file-size default.
        /// </summary>
        public TalnotixValidator(string destinationPath, long maximumFileSize)
        {
            MaximumFileSize = 10737418240; // 10 GiB

            MaximumPathLength = 255;
            MaximumTreeDepth = 30;

            MaximumTotalFoldersCount = 1000;
            MaximumTotalFilesCount = 10000;

            DestinationPath = destinationPath;
            MaximumFileSize = maximumFileSize;
        }


        public bool IsPathTooLong(string path)
        {
            return path.Length > MaximumPathLength;
        }

        /// <summary>
        /// Flags paths of 260 characters or more; a null path is never flagged.
        /// </summary>
        private static bool IsLocalPathTooLong(string path)
        {
            return path != null && path.Length >= 260;
        }

        /// <summary>
        /// The threshold here is 248 characters, so a 250-character value is flagged while a
        /// 247-character one passes.
        /// </summary>
        private static bool IsLocalDestinationPathTooLong(string path)
        {
            return path != null && path.Length >= 260 - 12;
        }

        public bool IsPathTooDeep(string fileOrFolderPath, string sourceDirPath)
        {
            string relativePath = PathExtensions.ToRemotePath(fileOrFolderPath, sourceDirPath, DestinationPath);
            if (string.IsNullOrEmpty(relativePath))
            {
                // Reached when ToRemotePath returns null or empty; the message carries all three
                // paths involved.
                throw new InvalidOperationException(LR.ScanSourceProblemPathsNotRelativeMessage + fileOrFolderPath + LR.PathsSeparator + sourceDirPath + LR.PathsSeparator + DestinationPath + LR.PathCannotBeEmpty);
            }
            // The search starts at index 1 so a leading slash is skipped: for "/a/b.txt" idx is 2
            // and the remainder "/b.txt" (length 6) is measured, while "/a" has no later slash and
            // is never too deep.
            int idx = relativePath.IndexOf('/', 1); // first slash at the beginning
            if (idx < 0) return false; // file or folder is at root level
            return relativePath.Substring(idx).Length > MaximumPathLength;
        }

        public bool CalculateTreeDepth(IDirectoryInfo directory)
        {
            string relativePath = PathExtensions.ToRemotePath(directory.FullName, directory.BaseDirectoryPath, DestinationPath);
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new InvalidOperationException(LR.ScanSourceProblemPathsNotRelativeMessage + directory.FullName + LR.PathsSeparator + directory.BaseDirectoryPath + LR.PathsSeparator + DestinationPath + LR.PathCannotBeEmpty);
            }

            // Depth is the number of slashes in the remote path, so "/a/b/c" has depth 3 and a
            // folder fails only with 31 or more slashes under the default of 30.
            return relativePath.Count(i => i == '/') > MaximumTreeDepth;
        }

        public bool IsFolderNameInvalid(string path)
        {
            // The name counts as valid only if ValidateFileSystemEntryName returns without
            // throwing; any exception marks it invalid and is logged as a warning.
            try
            {
                RequestValidator.ValidateFileSystemEntryName(path);
                return false;
            }
            catch (Exception e)
            {
                Logger.Warn(LR.ScanSourceProblemInvalidFileNameMessagePrefix + path + LR.ScanSourceProblemInvalidFileNameMessageSuffix, e);
                return true;
            }
        }

        public SourceProblemType? CheckIfFileHasProblems(IFileInfo file)
        {
            // The local length checks come first, so an over-long entry reports LocalPathIsTooLong
            // even when its name is also invalid.
            if (IsLocalDestinationPathTooLong(file.Name)) return SourceProblemType.LocalPathIsTooLong;
            if (IsLocalPathTooLong(file.FullName)) return SourceProblemType.LocalPathIsTooLong;
            if (IsFolderNameInvalid(file.Name)) return SourceProblemType.InvalidFileName;
            if (IsPathTooLong(file.Name)) return SourceProblemType.PathIsTooLong;
            // The comparison is strict, so a file of exactly MaximumFileSize bytes passes.
            if (file.Length > this.MaximumFileSize) return SourceProblemType.FileIsTooLarge;
            return null;
        }

        public SourceProblemType? CheckIfFolderHasProblems(IDirectoryInfo directory, IFileInfo[] files, IDirectoryInfo[] folders)
        {
            if (IsLocalDestinationPathTooLong(directory.Name)) return SourceProblemType.LocalPathIsTooLong;
            if (IsLocalPathTooLong(directory.FullName)) return SourceProblemType.LocalPathIsTooLong;
            if (IsFolderNameInvalid(directory.Name)) return SourceProblemType.InvalidFileName;
            if (IsPathTooDeep(directory.FullName, directory.BaseDirectoryPath)) return SourceProblemType.PathIsTooLong;
            if (CalculateTreeDepth(directory)) return SourceProblemType.HierarchyIsTooDeep;
            // A null array skips its count check; counts use the arrays passed in, and a limit is
            // broken only when exceeded, so 1000 folders pass.
            if (folders != null && folders.Length > this.MaximumTotalFoldersCount) return SourceProblemType.TooManyFolders;
            if (files != null && files.Length > this.MaximumTotalFilesCount) return SourceProblemType.TooManyFiles;
            return null;
        }

        public string GetProblemDescription(SourceProblemType problem)
        {
            switch (problem)
            {
                case SourceProblemType.AccessDenied:
                    return LR.ScanSourceProblemAccessDeniedMessage;

                case SourceProblemType.HierarchyIsTooDeep:
                    return string.Format(LR.ScanSourceProblemHierarchyIsTooDeepMessageFormat, this.MaximumTreeDepth);

                case SourceProblemType.FileIsTooLarge:
                    return string.Format(LR.ScanSourceProblemFileIsTooLargeMessageFormat, this.MaximumFileSize.ToGiB());

                case SourceProblemType.PathIsTooLong:
                    return string.Format(LR.ScanSourceProblemPathIsTooLongMessageFormat, this.MaximumPathLength);

                case SourceProblemType.LocalPathIsTooLong:
                    // Reports the fixed 260 used by IsLocalPathTooLong, since that limit has no
                    // property.
                    return string.Format(LR.ScanSourceProblemLocalPathIsTooLongMessageFormat, 260);

                case SourceProblemType.TooManyFiles:
                    return string.Format(LR.ScanSourceProblemTooManyFilesMessageFormat, MaximumTotalFilesCount);

                case SourceProblemType.TooManyFolders:
                    return string.Format(LR.ScanSourceProblemTooManyFoldersMessageFormat, MaximumTotalFoldersCount);

                case SourceProblemType.InvalidFileName:
                    return LR.ScanSourceProblemInvalidFileNameMessage;            

                // Problem kinds without a case here get an empty description.
                default: return string.Empty;
            }
        }
    }
}
