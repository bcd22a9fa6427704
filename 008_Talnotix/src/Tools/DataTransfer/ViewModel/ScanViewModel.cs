/*
 * Runs the source-scan step of a data transfer and exposes its settings, progress counters, status
 * text and problem list for binding. RunScan turns the include and exclude masks into regex
 * patterns, resets the counters and the shared output collection, then hands OnDirectoryScanned to
 * the disk service as a per-directory callback. That callback checks each folder and file with a
 * shared validator: accepted files go into the output collection and the counters, and rejected
 * ones become problem entries. A cancellation token source exists only while a scan runs and is
 * set to null afterward, which is what CancelCurrentScan and WaitForCancellation rely on.
 * Serialize and Deserialize move the settings, counters and problems to and from JSON through the
 * nested ViewModelEntity.
 */
using Talnotix.Common.Extensions;
using Talnotix.Common.Log;
using Talnotix.Common.Utilities;
using Talnotix.Core.Contracts.Exceptions;
using Talnotix.Drive.UI.Contracts;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Properties;
using Talnotix.Tools.DataTransfer.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public class ScanViewModel : Bindable
    {
        private static readonly ILog Logger = Talnotix.Common.Log.Logger.Get();

        /// <summary>
        /// Created at the start of each scan, then disposed and set to null in RunScan's finally
        /// block, so null means no scan is running.
        /// </summary>
        private System.Threading.CancellationTokenSource mTokenSource;
        private readonly Window mOwner;
        private readonly IDialogService _DialogService;
        private readonly IDiskService mService;
        /// <summary>
        /// Supplied by the caller through the constructor. RunScan clears it when a scan starts.
        /// OnDirectoryScanned then adds one entry per accepted file and one length -1 entry per
        /// empty directory that has IncludeSubdirectories set.
        /// </summary>
        private readonly FastObservableCollection<DataTransferItemViewModel> outputFiles;
        /// <summary>
        /// Upper bound on accepted files; OnDirectoryScanned throws as soon as ScannedFiles exceeds
        /// it.
        /// </summary>
        private readonly int mSupportedFileCount;
        /// <summary>
        /// A single validator instance is used by the scan callback, by new problem entries and by
        /// restored problems. MaximumFileSize and SelectedDestinationPath push their values into
        /// it.
        /// </summary>
        private readonly TalnotixValidator m_Validator;

        /// <summary>
        /// Set after the first warning, so later scans on the same instance skip that dialog. It is
        /// not serialized.
        /// </summary>
        private bool _ScanWarningAlreadyShown = false;
        public bool ScanWarningAlreadyShown
        {
            get { return _ScanWarningAlreadyShown; }
            set { _ScanWarningAlreadyShown = value; }
        }

        /// <summary>
        /// When true, RunScan skips the warning dialog and passes the flag on to
        /// ScanDirectoriesAsync.
        /// </summary>
        private bool _UseMigrationMetadataFiles = false;
        public bool UseMigrationMetadataFiles
        {
            get { return _UseMigrationMetadataFiles; }
            set { _UseMigrationMetadataFiles = value; }
        }

        /// <summary>
        /// True only after a scan finished without cancellation or error, and only while no new
        /// scan is running. It also requires outputFiles, which only the second constructor sets.
        /// GoNextCommand and NextButtonTitle depend on it, and RunScan asks for confirmation when
        /// it is true.
        /// </summary>
        public bool IsReady
        {
            get { return this.outputFiles != null && !IsScanning && ScanCompleted; }
        }

        /// <summary>
        /// Holds UTC ticks taken when a scan passes mask conversion and starts. A failed mask
        /// conversion leaves the previous value.
        /// </summary>
        private long m_LastScanTimestamp;
        public long LastScanTimestamp
        {
            get { return m_LastScanTimestamp; }
            private set { m_LastScanTimestamp = value; }
        }

        private long _MaximumFileSize;
        public long MaximumFileSize
        {
            get { return _MaximumFileSize; }
            set
            {
                _MaximumFileSize = value;
                // Passed on to the TalnotixValidator, which serves as the validator for scans and
                // restored problems.
                m_Validator.MaximumFileSize = value;
            }
        }

        /// <summary>
        /// An extra exclusion pattern passed to MasksToRegex together with ExcludeFileMask. It is
        /// neither reset nor serialized.
        /// </summary>
        private string _IgnoreFileNamePattern;
        public string IgnoreFileNamePattern
        {
            get { return _IgnoreFileNamePattern; }
            set { _IgnoreFileNamePattern = value; }
        }

        private RelayCommand _GoPreviousCommand;
        public RelayCommand GoPreviousCommand
        {
            get { return _GoPreviousCommand; }
            set { _GoPreviousCommand = value; }
        }

        private RelayCommand _GoNextCommand;
        public RelayCommand GoNextCommand
        {
            get { return _GoNextCommand; }
            set { _GoNextCommand = value; }
        }

        private RelayCommand _StartScanCommand;
        public RelayCommand StartScanCommand
        {
            get { return _StartScanCommand; }
            set { _StartScanCommand = value; }
        }

        private RelayCommand _StopScanCommand;
        public RelayCommand StopScanCommand
        {
            get { return _StopScanCommand; }
            set { _StopScanCommand = value; }
        }

        private RelayCommand _ResetIncludeFileMask;
        public RelayCommand ResetIncludeFileMask
        {
            get { return _ResetIncludeFileMask; }
            set { _ResetIncludeFileMask = value; }
        }

        private RelayCommand _ResetExcludeFileMask;
        public RelayCommand ResetExcludeFileMask
        {
            get { return _ResetExcludeFileMask; }
            set { _ResetExcludeFileMask = value; }
        }

        /// <summary>
        /// Setting it also raises notifications for ProblemCount and ScanProgressValue, so bound
        /// views refresh.
        /// </summary>
        public bool ScanCompleted
        {
            get { return Get<bool>(nameof(ScanCompleted)); }
            set
            {
                Set(value, nameof(ScanCompleted));
                OnPropertyChanged(nameof(ProblemCount));
                OnPropertyChanged(nameof(ScanProgressValue));
            }
        }

        public string IncludeFileMask
        {
            get { return Get<string>(nameof(IncludeFileMask)); }
            set { Set(value, nameof(IncludeFileMask)); }
        }

        public string ExcludeFileMask
        {
            get { return Get<string>(nameof(ExcludeFileMask)); }
            set { Set(value, nameof(ExcludeFileMask)); }
        }

        public int ScannedDirectories
        {
            get { return Get<int>(nameof(ScannedDirectories)); }
            set { Set(value, nameof(ScannedDirectories)); }
        }

        public int ScannedEmptyDirectories
        {
            get { return Get<int>(nameof(ScannedEmptyDirectories)); }
            set { Set(value, nameof(ScannedEmptyDirectories)); }
        }

        public int ScannedFiles
        {
            get { return Get<int>(nameof(ScannedFiles)); }
            set
            {
                Set(value, nameof(ScannedFiles));
                OnPropertyChanged(nameof(ScanProgressValue));
                OnPropertyChanged(nameof(ProblemCount));
                OnPropertyChanged(nameof(ScanProgressValue));
            }
        }

        public long ScannedDataSize
        {
            get { return Get<long>(nameof(ScannedDataSize)); }
            set { Set(value, nameof(ScannedDataSize)); }
        }

        /// <summary>
        /// Must be set before a scan, because RunScan passes it to the disk service and enumerates
        /// it for logging.
        /// </summary>
        public IDirectoryInfo[] SelectedSourceDirectories { get; set; }
        public string SelectedDestinationPath
        {
            get { return Get<string>(nameof(SelectedDestinationPath)); }
            set
            {
                Set(value, nameof(SelectedDestinationPath));
                // Keeps the validator's destination in step with the bound value.
                m_Validator.DestinationPath = value;
            }
        }

        public string StatusMessage
        {
            get { return Get<string>(nameof(StatusMessage)); }
            set { Set(value, nameof(StatusMessage)); }
        }

        public bool EnableDateFilter
        {
            get { return Get<bool>(nameof(EnableDateFilter)); }
            set { Set(value, nameof(EnableDateFilter)); }
        }

        /// <summary>
        /// Holds local time. Reset defaults it to seven days before now. RunScan converts it to UTC
        /// and uses it only when EnableDateFilter is true.
        /// </summary>
        public DateTime? ScanFromDate
        {
            get { return Get<DateTime?>(nameof(ScanFromDate)); }
            set { Set(value, nameof(ScanFromDate)); }
        }

        public string NextButtonTitle
        {
            get { return (IsReady ? LR.NextButtonTitle : LR.ScanButtonTitle); }
        }

        /// <summary>
        /// Takes only two values: 0 while ScannedFiles is zero or less, and 100 once at least one
        /// file was accepted. For example, ScannedFiles 1 gives 100.
        /// </summary>
        public double ScanProgressValue
        {
            get
            {
                if (ScannedFiles <= 0)
                {
                    return 0;
                }
                else
                {
                    return 100;
                }
            }
        }

        public bool IsScanning
        {
            get { return Get<bool>(nameof(IsScanning)); }
            set
            {
                Set(value, nameof(IsScanning));
                OnPropertyChanged(nameof(ProblemCount));
                OnPropertyChanged(nameof(ScanProgressValue));
            }
        }

        /// <summary>
        /// Reads the Problems collection directly; OnProblemsChanged raises its change notification
        /// whenever that collection changes.
        /// </summary>
        public int ProblemCount
        {
            get
            {
                return this.Problems.Count;
            }
        }

        private ObservableCollection<ProblemItemViewModel> _Problems = null;
        public ObservableCollection<ProblemItemViewModel> Problems
        {
            get { return _Problems; }
            set { _Problems = value; }
        }

        /// <summary>
        /// Blocks the calling thread, polling every 100 ms until RunScan's finally block sets
        /// mTokenSource to null. It returns at once when no scan is running. Pair it with
        /// CancelCurrentScan to stop a scan and wait for its cleanup.
        /// </summary>
        public void WaitForCancellation()
        {
            while (mTokenSource != null)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
            }
        }

        /// <summary>
        /// Signals the token passed to ScanDirectoriesAsync and does nothing when no scan is
        /// running. RunScan handles an OperationCanceledException by setting the cancelled status
        /// message.
        /// </summary>
        public void CancelCurrentScan()
        {
            mTokenSource?.Cancel();
        }

        /// <summary>
        /// Order matters here: the mask reset commands and Problems must exist before Reset, which
        /// executes those commands and clears the collection. This constructor alone leaves the
        /// owner, services, output collection and GoNextCommand unset, and RunScan uses all of
        /// them.
        /// </summary>
        public ScanViewModel()
        {
            m_Validator = new TalnotixValidator();
            StartScanCommand = new RelayCommand(StartScan, CanStartScan);
            StopScanCommand = new RelayCommand(StopScan, CanStopScan);
            ResetIncludeFileMask = new RelayCommand(ResetIncludeFileMaskToDefault, CanResetIncludeFileMask);
            ResetExcludeFileMask = new RelayCommand(ResetExcludeFileMaskToDefault, CanResetExcludeFileMask);
            Problems = new ObservableCollection<ProblemItemViewModel>();
            this.Problems.CollectionChanged += OnProblemsChanged;
            Reset();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so commands, Problems and defaults are in
        /// place before the services and output collection are stored. GoNextCommand is enabled
        /// only while IsReady holds; GoPreviousCommand has no CanExecute condition.
        /// </summary>
        public ScanViewModel(Window owner, IStepController stepController, IDialogService dialogService, IDiskService diskService, FastObservableCollection<DataTransferItemViewModel> outputFiles, int maximumSupportedScanFileCount) : this()
        {
            mOwner = owner;
            _DialogService = dialogService;
            this.mService = diskService;
            this.outputFiles = outputFiles;
            mSupportedFileCount = maximumSupportedScanFileCount;
            GoNextCommand = new RelayCommand(_ => stepController.GoNext(), _ => IsReady);
            GoPreviousCommand = new RelayCommand(_ => stepController.GoPrevious());
        }

        /// <summary>
        /// Returns the counters, masks, status and date to their defaults and empties Problems. It
        /// leaves outputFiles, EnableDateFilter, MaximumFileSize and the source selection
        /// untouched. The masks are reset through the same commands the view binds to.
        /// </summary>
        public void Reset()
        {
            Problems.Clear();
            ResetIncludeFileMask.Execute(null);
            ResetExcludeFileMask.Execute(null);
            ScanCompleted = false;

            ScannedDirectories = 0;
            ScannedEmptyDirectories = 0;
            ScannedFiles = 0;
            ScannedDataSize = 0;
            StatusMessage = null;

            IsScanning = false;

            // Sets the default start of the optional date filter to one week before the current
            // local time.
            ScanFromDate = DateTime.Now.AddDays(-7);
        }

        /// <summary>
        /// A null string, or JSON that yields no entity, leaves every property unchanged. Restored
        /// problems are appended to Problems without clearing it first, so call Reset beforehand
        /// when starting fresh. Only ViewModelEntity fields are restored; source directories,
        /// destination path and UseMigrationMetadataFiles keep their current values.
        /// </summary>
        public void Deserialize(string savedState)
        {
            var viewModel = savedState?.FromJson<ViewModelEntity>();
            if (viewModel == null)
            {
                return;
            }
            else
            {
                IncludeFileMask = viewModel.IncludeFileMask;
                ExcludeFileMask = viewModel.ExcludeFileMask;
                EnableDateFilter = viewModel.EnableDateFilter;
                ScanCompleted = viewModel.ScanCompleted;
                ScannedDataSize = viewModel.ScannedDataSize;
                ScannedFiles = viewModel.ScannedFiles;
                ScannedDirectories = viewModel.ScannedDirectories;
                ScannedEmptyDirectories = viewModel.ScannedEmptyDirectories;
                StatusMessage = viewModel.StatusMessage;
                ScanFromDate = viewModel.ScanFromDate;
                // Assigned before the problems are rebuilt, so the shared validator already holds
                // the restored limit when each ProblemItemViewModel is created with it.
                MaximumFileSize = viewModel.MaximumFileSize;

                if (viewModel.Problems != null)
                {
                    foreach (var item in viewModel.Problems)
                    {
                        Problems.Add(new ProblemItemViewModel(item, m_Validator));
                    }
                }
            }
        }

        /// <summary>
        /// Takes a snapshot through ViewModelEntity; the output file list and source selection are
        /// not part of it.
        /// </summary>
        public string Serialize()
        {
            return new ViewModelEntity(this).ToJson();
        }

        /// <summary>
        /// A plain JSON shape for the persisted state. Its parameterless constructor lets the
        /// deserializer create instances.
        /// </summary>
        public class ViewModelEntity
        {
            public bool ScanCompleted { get; set; }
            public string IncludeFileMask { get; set; }
            public string ExcludeFileMask { get; set; }
            public int ScannedDirectories { get; set; }
            public int ScannedEmptyDirectories { get; set; }
            public int ScannedFiles { get; set; }
            public long ScannedDataSize { get; set; }
            public string StatusMessage { get; set; }
            public bool EnableDateFilter { get; set; }
            public DateTime? ScanFromDate { get; set; }
            public long MaximumFileSize { get; set; }
            public List<SourceProblemInfo> Problems { get; set; }

            public ViewModelEntity()
            {
            }

            public ViewModelEntity(ScanViewModel viewModel)
            {
                ScannedEmptyDirectories = viewModel.ScannedEmptyDirectories;
                MaximumFileSize = viewModel.MaximumFileSize;
                ScannedFiles = viewModel.ScannedFiles;
                EnableDateFilter = viewModel.EnableDateFilter;
                ExcludeFileMask = viewModel.ExcludeFileMask;
                IncludeFileMask = viewModel.IncludeFileMask;
                // Each problem is reduced to path, size and type, which is all Deserialize uses to
                // rebuild it against the validator.
                Problems = viewModel.Problems.Select(pi => new SourceProblemInfo(pi.Path, pi.FileSize, pi.ProblemType)).ToList();
                ScanCompleted = viewModel.ScanCompleted;
                ScanFromDate = viewModel.ScanFromDate;
                ScannedDataSize = viewModel.ScannedDataSize;
                ScannedDirectories = viewModel.ScannedDirectories;
                StatusMessage = viewModel.StatusMessage;
            }
        }

        private void StartScan(object parameter)
        {
            RunScan();
        }

        private bool CanStartScan(object parameter)
        {
            return !IsScanning;
        }

        private void StopScan(object parameter)
        {
            CancelCurrentScan();
        }

        private bool CanStopScan(object parameter)
        {
            return IsScanning;
        }

        private void ResetIncludeFileMaskToDefault(object parameter)
        {
            IncludeFileMask = "*";
        }

        private bool CanResetIncludeFileMask(object parameter)
        {
            return !IsScanning;
        }

        private void ResetExcludeFileMaskToDefault(object parameter)
        {
            ExcludeFileMask = "";
        }

        private bool CanResetExcludeFileMask(object parameter)
        {
            return !IsScanning;
        }

        private void OnProblemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ProblemCount));
        }

        /// <summary>
        /// The steps run in this order: confirm that a finished scan may be replaced, show the
        /// one-time warning, convert the masks, reset state, await the disk scan, then show the
        /// problem dialog if anything was flagged. Failures of the scan itself are caught inside,
        /// and the finally block always clears IsScanning and the token source.
        /// </summary>
        private async void RunScan()
        {
            // A completed scan already exists here. Choosing Cancel keeps its results and drops
            // the new scan.
            if (this.IsReady)
            {
                if (this._DialogService.ShowMessage(mOwner, LR.ScanResetConfirmationMessage, LR.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            if (!UseMigrationMetadataFiles)
            {
                if (!this.ScanWarningAlreadyShown)
                {
                    this._DialogService.ShowMessage(mOwner, (LR.ScanWarningMessage), LR.Warning, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.ScanWarningAlreadyShown = true;
                }
            }
            string includeFileMask;
            string excludeFileMask;

            // Mask conversion runs before any state changes, so an invalid mask leaves the
            // previous results, counters and Problems as they were.
            try
            {
                includeFileMask = PathExtensions.MasksToRegex(IncludeFileMask, "");
                excludeFileMask = PathExtensions.MasksToRegex(ExcludeFileMask, IgnoreFileNamePattern);
            }
            catch (Exception ex)
            {
                Logger.Error("FF2019061013270910", ex);
                this._DialogService.ShowMessageForException(mOwner, ex);
                return;
            }

            // Problems are cleared only here, after the masks converted successfully.
            this.Problems.Clear();
            IsScanning = true;
            this.LastScanTimestamp = DateTime.UtcNow.Ticks;

            // IsScanning just changed, so the commands whose CanExecute depends on it must
            // re-query; otherwise the buttons would keep their pre-scan state.
            this.StartScanCommand.RaiseCanExecuteChanged();
            GoNextCommand.RaiseCanExecuteChanged();
            ResetIncludeFileMask.RaiseCanExecuteChanged();
            ResetExcludeFileMask.RaiseCanExecuteChanged();

            Logger.Info($"Scan started...{Environment.NewLine}");
            Logger.Info($"Parameters: IncludeFileMask='{IncludeFileMask}', ExcludeFileMask='{ExcludeFileMask}', UseMigrationMetadataFiles={UseMigrationMetadataFiles}");
            // Null when the date filter is off or no date is set. Otherwise the local date is
            // converted to UTC before it is passed on.
            var fromDateTime = EnableDateFilter ? ScanFromDate?.ToUniversalTime() : null;
            if (fromDateTime.HasValue)
            {
                Logger.Info($"Scan from {fromDateTime}");
            }
            mTokenSource = new System.Threading.CancellationTokenSource();

            try
            {
                ScannedFiles = 0;
                ScannedDataSize = 0;
                ScannedDirectories = 0;
                ScannedEmptyDirectories = 0;
                // Reset inside the try, so a cancelled or failed scan ends with ScanCompleted
                // false and therefore IsReady false.
                ScanCompleted = false;

                // Cleared before scanning, so the collection holds only the current scan's
                // entries.
                this.outputFiles.Clear();

                // Throttles StatusMessage updates in OnDirectoryScanned.
                var watch = Stopwatch.StartNew();
                var baseDirectories = this.SelectedSourceDirectories;
                Logger.Info($"Source directories: {Environment.NewLine}{string.Join(Environment.NewLine, baseDirectories.Select(sd => $"IncludeSubdirectories: {(sd.IncludeSubdirectories ? "Yes" : "No")}, Path: '{sd.FullName.Quote("'")}', BaseDirectoryPath: '{sd.BaseDirectoryPath.Quote("'")}'"))}");

                // The callback's bool result is returned to the disk service.
                // ShowSourceScanException is passed as the handler for directory-level exceptions,
                // and the token ties the call to CancelCurrentScan.
                await this.mService.ScanDirectoriesAsync(this.SelectedSourceDirectories, includeFileMask, excludeFileMask, (scannedDirectory, foundFiles, foundDirectories) =>
                {
                    return OnDirectoryScanned(scannedDirectory, foundFiles, foundDirectories, m_Validator, watch);
                }, this.UseMigrationMetadataFiles, fromDateTime, ShowSourceScanException, mTokenSource.Token);
                // Reached only when the awaited scan finishes without throwing.
                this.StatusMessage = LR.ScanCompletedMessage;
                this.ScanCompleted = true;
            }
            catch (OperationCanceledException)
            {
                // On cancellation the counters and outputFiles keep what was gathered before the
                // cancel, but ScanCompleted stays false.
                Logger.Warn($"Scan operation cancelled.");
                this.StatusMessage = LR.ScanCancelledMessage;
            }
            catch (Exception ex)
            {
                // Any other failure gets the same status text as a cancellation, but it is also
                // logged and shown to the user.
                Logger.Error("Error", ex);
                this.StatusMessage = LR.ScanCancelledMessage;
                this._DialogService.ShowMessageForException(mOwner, ex);
            }
            finally
            {
                IsScanning = false;
                this.StartScanCommand.RaiseCanExecuteChanged();
                GoNextCommand.RaiseCanExecuteChanged();
                ResetIncludeFileMask.RaiseCanExecuteChanged();
                ResetExcludeFileMask.RaiseCanExecuteChanged();

                // Disposing and then nulling marks the end of the scan for CancelCurrentScan and
                // WaitForCancellation; a cancel request after this point does nothing.
                mTokenSource.Dispose();
                mTokenSource = null;

                Logger.Info($"Scan complete.{Environment.NewLine}" +
                    $"Scanned Directories: {this.ScannedDirectories} Directories (Including {this.ScannedEmptyDirectories} empty Directories), " +
                    $"Scanned Files: {this.ScannedFiles} Files, {this.ScannedDataSize.ToReadableFileSize1024()}");
            }

            // This runs after the finally block and only for a completed scan. Cancelled or failed
            // scans keep their problems listed but show no dialog.
            if (this.ScanCompleted && this.ProblemCount > 0)
            {
                this._DialogService.ShowSourceProblemDialog(mOwner, this.Problems);
            }
        }

        /// <summary>
        /// The problem is built from the file when one is given, otherwise from the directory. The
        /// path is file.FullName or directory.FullName, and the size is file.Length or -1. The add
        /// is routed through App.RunInUIThread.
        /// </summary>
        private void AddProblem(SourceProblemType problemType, ITalnotixValidator validator, IDirectoryInfo directory, IFileInfo file)
        {
            App.RunInUIThread(() =>
            {
                this.Problems.Add(new ProblemItemViewModel(new SourceProblemInfo(file?.FullName ?? directory.FullName, file?.Length ?? -1, problemType), validator));
            });
        }

        /// <summary>
        /// Access-denied and path-too-long errors become problem entries for the directory, with
        /// size -1 and no dialog. Any other exception shows its message in a warning dialog instead
        /// of adding a problem.
        /// </summary>
        private void ShowSourceScanException(IDirectoryInfo directory, Exception exception, string message)
        {
            if (exception is UnauthorizedAccessException)
            {
                AddProblem(SourceProblemType.AccessDenied, m_Validator, directory, null);
            }
            else if (exception is PathTooLongException)
            {
                AddProblem(SourceProblemType.LocalPathIsTooLong, m_Validator, directory, null);
            }
            else
            {
                this._DialogService.ShowMessage(mOwner, message, LR.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// A folder problem records one entry for the directory and returns false without looking
        /// at its files. Otherwise each file is either recorded as a problem or accepted into
        /// outputFiles and the counters. The method then returns true, unless the file limit is
        /// exceeded.
        /// </summary>
        private bool OnDirectoryScanned(IDirectoryInfo scannedDirectory, IFileInfo[] foundFiles, IDirectoryInfo[] foundDirectories, ITalnotixValidator validator, Stopwatch watch)
        {
            // Allows at most one status update per 100 ms. For example, a directory reached 40 ms
            // after the last update leaves StatusMessage unchanged.
            if (watch.ElapsedMilliseconds > 100)
            {
                this.StatusMessage = foundFiles.FirstOrDefault()?.FullName ?? scannedDirectory.FullName;
                watch.Restart();
            }
            var dirProblem = validator.CheckIfFolderHasProblems(scannedDirectory, foundFiles, foundDirectories);
            if (dirProblem.HasValue)
            {
                AddProblem(dirProblem.Value, validator, scannedDirectory, null);
                return false;
            }

            var fileCount = 0;
            var dataLen = 0L;
            foreach (var file in foundFiles)
            {
                var fileProblem = validator.CheckIfFileHasProblems(file);
                if (fileProblem.HasValue)
                {
                    // The problem carries the file's own path and size, because the file argument
                    // is not null here.
                    AddProblem(fileProblem.Value, validator, scannedDirectory, file);
                }
                else
                {
                    fileCount++;
                    dataLen += file.Length;

                    this.outputFiles.Add(new DataTransferItemViewModel(scannedDirectory.BaseDirectoryPath, file.FullName, file.Length));
                }
            }
            // Counts only subdirectories that pass the folder check on their own, with no file or
            // child lists. Subdirectories with problems are not counted.
            var dirCount = foundDirectories.Count(d => !validator.CheckIfFolderHasProblems(d, null, null).HasValue);
            // Counters are updated once per directory rather than per file, so bound views get one
            // notification per directory. For example, with a limit of 1000, ScannedFiles 990 plus
            // 20 accepted files gives 1010, and the check below throws.
            ScannedFiles += fileCount;
            ScannedDataSize += dataLen;
            // Example: a folder with IncludeSubdirectories false, no accepted files and no clean
            // subfolders is not counted. With IncludeSubdirectories true it counts as scanned and,
            // by the next check, also as empty.
            if (fileCount > 0 || dirCount > 0 || scannedDirectory.IncludeSubdirectories)
            {
                ScannedDirectories++;
            }
            // The empty directory becomes an outputFiles entry with its own path and length -1,
            // the same -1 size used for directory problems.
            if (scannedDirectory.IncludeSubdirectories && fileCount == 0 && dirCount == 0)
            {
                ScannedEmptyDirectories++;
                this.outputFiles.Add(new DataTransferItemViewModel(scannedDirectory.BaseDirectoryPath, scannedDirectory.FullName, -1));
            }
            // The limit is checked after this directory's files are already added, so ScannedFiles
            // can end up above mSupportedFileCount; the exception propagates out of the scan and
            // RunScan shows its message, leaving ScanCompleted false.
            if (ScannedFiles > mSupportedFileCount)
            {
                throw new ConflictCoreException(string.Format(LR.ScanFileCountLimitExceededMessageFormat, mSupportedFileCount));
            }
            return true;
        }
    }
}
