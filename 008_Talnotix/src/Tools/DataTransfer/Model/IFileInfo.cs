/*
 * Exposes a file's size, names, UTC timestamps, existence and attributes. The timestamps and
 * attributes can be set as well as read.
 */
using System;
using System.IO;

namespace Talnotix.Tools.DataTransfer.Model
{
    public interface IFileInfo
    {
        long Length { get; }
        string Name { get; }
        string FullName { get; }
        DateTime CreationTimeUtc { get; set; }
        DateTime LastAccessTimeUtc { get; set; }
        DateTime LastWriteTimeUtc { get; set; }
        bool Exists { get; }
        FileAttributes Attributes { get; set; }
    }
}
