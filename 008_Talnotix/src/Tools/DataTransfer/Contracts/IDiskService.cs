/*
 * Gives file system access through the IDirectoryInfo and IFileInfo abstractions, so scanning and
 * metadata logic can work on something other than the real disk. A scan runs asynchronously and
 * reports results through callbacks. Separate members check and write migration metadata for files
 * and folders.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talnotix.Tools.DataTransfer.Model;

namespace Talnotix.Tools.DataTransfer.Contracts
{
    public interface IDiskService
    {
        IDirectoryInfo[] GetDriveRootDirectories();

        IFileInfo GetFileInfo(string fileName);

        IDirectoryInfo GetDirectoryInfo(string directoryPath);

        IDirectoryInfo[] GetDirectories(IDirectoryInfo directoryInfo);

        /// <summary>
        /// directoryScanFinishedAction receives a scanned directory with its files and
        /// subdirectories and returns a bool. I/O errors go to ioExceptionHandlerAction with the
        /// directory, the exception and a string.
        /// </summary>
        Task ScanDirectoriesAsync(
            IDirectoryInfo[] directories,
            string includeFilePattern,
            string excludeFilePattern,
            Func<IDirectoryInfo, IFileInfo[], IDirectoryInfo[], bool> directoryScanFinishedAction,
            bool useMigrationMetadataFiles,
            DateTime? scanFromDate,
            Action<IDirectoryInfo, Exception, string> ioExceptionHandlerAction,
            CancellationToken cancellationToken);

        bool HasValidFileMigrationMetadata(IFileInfo fileInfo, IFileInfo metadataFileInfo);

        bool HasValidFolderMigrationMetadata(string fullPath);

        void WriteFolderMigrationMetadata(string fullPath);

        void WriteFileMigrationMetadata(IFileInfo fileInfo);
    }
}
