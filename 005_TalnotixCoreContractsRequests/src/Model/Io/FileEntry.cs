using System.IO;

namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// A file of the drive with its current version.
    /// </summary>
    public class FileEntry : IFileSystemEntry
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public FileAttributes Attributes { get; set; }

        public FileVersion CurrentVersion { get; set; }
    }
}
