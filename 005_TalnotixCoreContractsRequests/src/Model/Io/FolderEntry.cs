using System.IO;

namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// A folder of the drive.
    /// </summary>
    public class FolderEntry : IFileSystemEntry
    {
        public FolderEntry()
        {
            Attributes = FileAttributes.Directory;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public FileAttributes Attributes { get; set; }

        public string Path { get; set; }

        public FolderType Type { get; set; }

        public FolderAccess Access { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
