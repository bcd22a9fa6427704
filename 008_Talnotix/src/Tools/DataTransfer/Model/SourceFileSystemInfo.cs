using System;
using System.IO;

namespace Talnotix.Tools.DataTransfer.Model
{
    /// <summary>
    /// What a local source folder and a local source file share.
    /// </summary>
    public abstract class SourceFileSystemInfo
    {
        private readonly FileSystemInfo m_Info;

        protected SourceFileSystemInfo(FileSystemInfo info)
        {
            m_Info = info;
        }

        public string Name => m_Info.Name;

        public string FullName => m_Info.FullName;

        public DateTime CreationTimeUtc
        {
            get => m_Info.CreationTimeUtc;
            set => m_Info.CreationTimeUtc = value;
        }

        public DateTime LastAccessTimeUtc
        {
            get => m_Info.LastAccessTimeUtc;
            set => m_Info.LastAccessTimeUtc = value;
        }

        public DateTime LastWriteTimeUtc
        {
            get => m_Info.LastWriteTimeUtc;
            set => m_Info.LastWriteTimeUtc = value;
        }

        public bool Exists => m_Info.Exists;

        public FileAttributes Attributes
        {
            get => m_Info.Attributes;
            set => m_Info.Attributes = value;
        }
    }
}
