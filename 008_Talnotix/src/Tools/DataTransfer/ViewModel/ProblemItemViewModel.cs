/*
 * Exposes one problem row for binding. Each setter stores its value and raises PropertyChanged.
 * The FileSize and ProblemType setters also announce FileSizeString and ProblemDescription, which
 * are computed on each read and never stored.
 */
using System.ComponentModel;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Utilities;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public partial class ProblemItemViewModel : INotifyPropertyChanged
    {
        private readonly ITalnotixValidator _talnotixValidator;
        
        #region Public Properties
        private string _path;
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                OnPropertyChanged(nameof(Path));
            }
        }

        private long _fileSize;
        public long FileSize
        {
            get => _fileSize;
            set
            {
                _fileSize = value;
                OnPropertyChanged(nameof(FileSize));
                // FileSizeString has no setter, so this is the only change notice it gets when the
                // size changes.
                OnPropertyChanged(nameof(FileSizeString));
            }
        }

        public string FileSizeString
        {
            // A negative size marks a folder and shows the folder message, so -1 gives that
            // message, while a size of 2048 is formatted by ToReadableFileSize1024.
            get => (FileSize < 0) ? Properties.LR.FileSizeFolderMessage : FileSize.ToReadableFileSize1024();
        }

        private SourceProblemType _problemType;
        public SourceProblemType ProblemType
        {
            get => _problemType;
            set
            {
                _problemType = value;
                OnPropertyChanged(nameof(ProblemType));
                OnPropertyChanged(nameof(ProblemDescription));
            }
        }

        public string ProblemDescription
        {
            // The validator is asked on every read, and its field stays null when the
            // parameterless constructor was used.
            get => _talnotixValidator.GetProblemDescription(ProblemType);
        }
        #endregion Public Properties
    }
}
