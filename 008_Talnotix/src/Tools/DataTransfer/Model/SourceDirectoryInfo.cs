using System.IO;
using System.Linq;

namespace Talnotix.Tools.DataTransfer.Model
{
    /// <summary>
    /// A local source folder. Its subfolders carry its <see cref="IncludeSubdirectories"/> and
    /// <see cref="BaseDirectoryPath"/>, which the scan descends and builds relative paths with.
    /// </summary>
    public class SourceDirectoryInfo : SourceFileSystemInfo, IDirectoryInfo
    {
        private readonly DirectoryInfo m_Info;

        public SourceDirectoryInfo(string path)
            : this(new DirectoryInfo(path))
        {
        }

        public SourceDirectoryInfo(DirectoryInfo info)
            : base(info)
        {
            m_Info = info;
            IncludeSubdirectories = true;
        }

        public bool IncludeSubdirectories { get; set; }

        public string BaseDirectoryPath { get; set; }

        public IDirectoryInfo[] EnumerateDirectories(string searchPattern = "*")
        {
            return m_Info.EnumerateDirectories(searchPattern)
                .Select(d => (IDirectoryInfo)new SourceDirectoryInfo(d) { IncludeSubdirectories = IncludeSubdirectories, BaseDirectoryPath = BaseDirectoryPath })
                .ToArray();
        }

        public IFileInfo[] EnumerateFiles(string searchPattern = "*")
        {
            return m_Info.EnumerateFiles(searchPattern).Select(f => (IFileInfo)new SourceFileInfo(f.FullName)).ToArray();
        }

        /// <summary>
        /// The text a tree item shows: the folder's name, or the whole path of a drive root.
        /// </summary>
        public override string ToString()
        {
            return m_Info.Parent == null ? FullName : Name;
        }
    }
}
