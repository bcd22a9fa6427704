using System.IO;

namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// A folder or a file; <see cref="Attributes"/> holds <see cref="FileAttributes.Directory"/> for a folder.
    /// </summary>
    public interface IFileSystemEntry
    {
        string Id { get; set; }

        string Name { get; set; }

        FileAttributes Attributes { get; set; }
    }
}
