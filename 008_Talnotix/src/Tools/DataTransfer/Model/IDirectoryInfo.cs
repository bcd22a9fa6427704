/*
 * Mirrors the parts of a directory's metadata used by the transfer, plus the IncludeSubdirectories
 * and BaseDirectoryPath settings. Listing returns whole arrays rather than lazy sequences.
 */
using System;
using System.IO;

namespace Talnotix.Tools.DataTransfer.Model
{
    public interface IDirectoryInfo
    {
        bool IncludeSubdirectories { get; set; }
        string BaseDirectoryPath { get; set; }
        string Name { get; }
        string FullName { get; }
        DateTime CreationTimeUtc { get; set; }
        DateTime LastAccessTimeUtc { get; set; }
        DateTime LastWriteTimeUtc { get; set; }
        bool Exists { get; }
        FileAttributes Attributes { get; set; }
        /// <summary>
        /// The default "*" is the usual match-all wildcard.
        /// </summary>
        IDirectoryInfo[] EnumerateDirectories(string searchPattern = "*");
        IFileInfo[] EnumerateFiles(string searchPattern = "*");
    }
}
