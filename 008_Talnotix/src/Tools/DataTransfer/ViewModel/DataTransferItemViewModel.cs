using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Utilities;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    /// <summary>
    /// A file (or, with size -1, an empty folder) to transfer, with its status.
    /// </summary>
    public class DataTransferItemViewModel : Bindable
    {
        public DataTransferItemViewModel(string baseSourcePath, string fileName, long fileSize)
        {
            BaseSourcePath = baseSourcePath;
            FileName = fileName;
            FileSize = fileSize;
        }

        /// <summary>
        /// The source folder the file's destination path is taken relative to.
        /// </summary>
        public string BaseSourcePath { get; }

        /// <summary>
        /// The full local path.
        /// </summary>
        public string FileName { get; }

        public long FileSize { get; }

        public string FileSizeString => FileSize < 0 ? Properties.LR.FileSizeFolderMessage : FileSize.ToReadableFileSize1024();

        public DataTransferFileStatus Status
        {
            get { return Get<DataTransferFileStatus>(); }
            set { Set(value); }
        }

        public string StatusMessage
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public double Progress
        {
            get { return Get<double>(); }
            set { Set(value); }
        }
    }
}
