namespace Talnotix.Tools.DataTransfer.Model
{
    /// <summary>
    /// A problem the scan found with a source file or folder.
    /// </summary>
    public class SourceProblemInfo
    {
        public SourceProblemInfo(string path, long fileSize, SourceProblemType type)
        {
            Path = path;
            FileSize = fileSize;
            Type = type;
        }

        public string Path { get; }

        public long FileSize { get; }

        public SourceProblemType Type { get; }
    }
}
