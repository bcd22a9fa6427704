using System.IO;

namespace Talnotix.Tools.DataTransfer.Model
{
    /// <summary>
    /// A local source file.
    /// </summary>
    public class SourceFileInfo : SourceFileSystemInfo, IFileInfo
    {
        private readonly FileInfo m_Info;

        public SourceFileInfo(string path)
            : this(new FileInfo(path))
        {
        }

        private SourceFileInfo(FileInfo info)
            : base(info)
        {
            m_Info = info;
        }

        public long Length => m_Info.Length;
    }
}
