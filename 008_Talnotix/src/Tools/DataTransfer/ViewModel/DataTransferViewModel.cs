/*
 * Uploads a queue of files to a destination path for one WPF step and shows each file in one of
 * four bound collections: pending, transferred, ignored or failed. The start command runs
 * ExecuteTransfer, which feeds pending files into a LimitedTaskPool. The pool is capped by a
 * configured task count and by how many files larger than 64 MiB may run at once. Each task runs
 * DataTransferItemUploader on its own thread and then moves the file into its outcome collection
 * on the UI thread. Totals, progress, estimated time and window title are re-announced whenever
 * any collection changes, while a CancellationTokenSource that exists only during a run drives
 * stopping and waiting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Properties;
using Talnotix.Tools.DataTransfer.Utilities;
using Talnotix.Common.Extensions;
using Talnotix.Common.Log;
using Talnotix.Common.Utilities;
using Talnotix.Common.Windows;
using Talnotix.Common.Windows.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talnotix.Core.Contracts.Exceptions;
using System.Windows.Controls;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public class DataTransferViewModel : Bindable
    {
        private static readonly ILog _log = Logger.Get();
        /// <summary>
        /// An empty or whitespace configuration value leaves the bandwidth unlocked; any other
        /// value becomes MaximumBandwidth and sets LockMaximumBandwidth in both Reset and
        /// Deserialize.
        /// </summary>
        private static readonly string _maximumBandwidth = ConfigurationHelper.ReadString("MaximumBandwidth");

        /// <summary>
        /// With no configured value, 1 processor gives min(4,16)=4, raised to 8; 4 processors give
        /// min(16,16)=16. A configured value is used as given but capped at 64.
        /// </summary>
        private static readonly int _maximumTaskCount =
            Math.Min(ConfigurationHelper.ReadOrDefault("MaximumTaskCount",
                Math.Max(8, Math.Min(Environment.ProcessorCount * 4, 16))), 64);

        /// <summary>
        /// Caps how many files over 64 MiB may transfer at once and pads each queuing batch. For
        /// example, 16 tasks give max(4,4)=4 and 64 tasks give 16.
        /// </summary>
        private static readonly int _pendingFilesThreshold = Math.Max(4, _maximumTaskCount/4); // 25%

        private Window _owner;
        private bool _useMigrationMedataFiles;

        public Window Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public bool UseMigrationMetadataFiles
        {
            get { return _useMigrationMedataFiles; }
            set { _useMigrationMedataFiles = value; }
        }

        private RelayCommand _goPrevious;
        private RelayCommand _startDataTransfer;
        private RelayCommand _stopDataTransfer;
        private RelayCommand _retrySelectedFiles;
        private RelayCommand _retryAllFiles;
        private ObservableCollection<string> _maximumBandwidthValues;
        /// <summary>
        /// This is a plain field rather than a Get/Set property because TransferFiles adds to it
        /// with Interlocked from several worker threads at once.
        /// </summary>
        private long _transferredDataSize;
        private long _totalDataSize;
        private FastObservableCollection<DataTransferItemViewModel> _pendingFiles;
        private FastObservableCollection<DataTransferItemViewModel> _transferredFiles;
        private FastObservableCollection<DataTransferItemViewModel> _ignoredFiles;
        private FastObservableCollection<DataTransferItemViewModel> _failedFiles;
        /// <summary>
        /// Non-null only while ExecuteTransfer runs; its finally block nulls it, which is what
        /// WaitForCancellation and CancelCurrentTransfer test.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private readonly Stopwatch _stopWatch;

        /// <summary>
        /// Holds the elapsed time of earlier runs, or a restored value, and is added to the
        /// stopwatch so ElapsedTime keeps growing across runs.
        /// </summary>
        private TimeSpan _beforeElapsed;

        private readonly Window _modalOwner;
        private readonly IStepController _stepController;
        private readonly IDialogService _dialogService;
        private readonly IDiskService _diskService;
        private readonly ITalnotixService _talnotixService;

        public RelayCommand GoPreviousCommand
        {
            get { return _goPrevious; }
            set { _goPrevious = value; }
        }

        public RelayCommand StartDataTransferCommand
        {
            get { return _startDataTransfer; }
            set { _startDataTransfer = value; }
        }

        public RelayCommand StopDataTransferCommand
        {
            get { return _stopDataTransfer; }
            set { _stopDataTransfer = value; }
        }

        public RelayCommand RetrySelectedFilesCommand
        {
            get { return _retrySelectedFiles; }
            set { _retrySelectedFiles = value; }
        }

        public RelayCommand RetryAllFilesCommand
        {
            get { return _retryAllFiles; }
            set { _retryAllFiles = value; }
        }

        public ObservableCollection<string> MaximumBandwidthValues
        {
            get { return _maximumBandwidthValues; }
            set { _maximumBandwidthValues = value; }
        }

        public string MaximumBandwidth
        {
            get { return Get<string>("MaximumBandwidth"); }
            set { Set(value, "MaximumBandwidth"); }
        }

        public bool LockMaximumBandwidth
        {
            get { return Get<bool>("LockMaximumBandwidth"); }
            set { Set(value, "LockMaximumBandwidth"); }
        }

        public bool IsTransferring
        {
            get { return Get<bool>("IsTransferring"); }
            set { Set(value, "IsTransferring"); }
        }

        public int TotalFiles
        {
            // Has no backing value of its own; bindings refresh because the constructor's
            // collection handler raises TotalFiles on every change.
            get { return PendingFiles.Count + TransferredFiles.Count + IgnoredFiles.Count + FailedFiles.Count; }
        }

        public double TotalProgress
        {
            // Counts transferred, ignored and failed files as done. For example, 10 files with 3
            // pending give 1 - 0.3 = 0.7; no files give 0.
            get { return TotalFiles > 0 ? 1 - PendingFiles.Count / (double) TotalFiles : 0; }
        }

        public TimeSpan ElapsedTime
        {
            get { return Get<TimeSpan>("ElapsedTime"); }
            set
            {
                Set(value, "ElapsedTime");
                OnPropertyChanged("EstimatedTime");
            }
        }

        public TimeSpan EstimatedTime
        {
            get
            {
                // Extrapolates linearly from progress so far. For example, 70 s elapsed at 0.7
                // progress gives 70/0.7 - 70 = 30 s; zero progress gives zero.
                return new TimeSpan(TotalProgress > 0
                    ? (long)(ElapsedTime.Ticks / TotalProgress - ElapsedTime.Ticks)
                    : 0);
            }
        }

        public long TransferredDataSize
        {
            get { return _transferredDataSize; }
            set
            {
                _transferredDataSize = value;
                // The readable text combines both sizes, so each setter raises it.
                OnPropertyChanged("ReadableTransferredDataSize");
            }
        }

        public long TotalDataSize
        {
            get { return _totalDataSize; }
            set
            {
                _totalDataSize = value;
                OnPropertyChanged("ReadableTransferredDataSize");
            }
        }

        public string ReadableTransferredDataSize
        {
            get
            {
                return TransferredDataSize.ToReadableFileSize1024() + " / " +
                       TotalDataSize.ToReadableFileSize1024();
            }
        }

        public string DestinationPath
        {
            get { return Get<string>("DestinationPath"); }
            set { Set(value, "DestinationPath"); }
        }

        public bool OverwriteExistingFiles
        {
            get { return Get<bool>("OverwriteExistingFiles"); }
            set { Set(value, "OverwriteExistingFiles"); }
        }

        public string WindowTitle
        {
            get
            {
               string retVal = null;
               if(TotalFiles > 0)
                {
                    // Once pending reaches zero the completion text replaces the percentage.
                    // Otherwise the progress is truncated, so 0.705 shows "70% - " before the app
                    // title.
                    retVal = (PendingFiles.Count == 0)? LR.TransferCompleted : string.Format("{0}%", (int)(TotalProgress * 100));
                }

               return (retVal == null) ? AppTitle : (retVal + " - " + AppTitle); 
            }
        }

        private static string AppTitle
        {
            get
            {
                string version = AssemblyHelper.GetFullVersionString();
                version = version.Substring(0, version.LastIndexOf('.'));
                return LR.AppTitle + " v" + version + " Beta";
            }
        }

        public void WaitForCancellation()
        {
            // Returns at once when no run is active. Otherwise it blocks the calling thread,
            // polling every 100 ms until ExecuteTransfer's finally block clears the source.
            while (_cancellationTokenSource != null)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(100));
            }
        }

        public void CancelCurrentTransfer()
        {
            // Does nothing when idle. During a run, the loop's ThrowIfCancellationRequested and
            // every in-flight upload holding the token see the cancellation.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        public FastObservableCollection<DataTransferItemViewModel> PendingFiles
        {
            get { return _pendingFiles; }
            set { _pendingFiles = value; }
        }

        public FastObservableCollection<DataTransferItemViewModel> TransferredFiles
        {
            get { return _transferredFiles; }
            set { _transferredFiles = value; }
        }

        public FastObservableCollection<DataTransferItemViewModel> IgnoredFiles
        {
            get { return _ignoredFiles; }
            set { _ignoredFiles = value; }
        }

        public FastObservableCollection<DataTransferItemViewModel> FailedFiles
        {
            get { return _failedFiles; }
            set { _failedFiles = value; }
        }

        public DataTransferViewModel()
        {
            _stopWatch = new Stopwatch();
            
            // Start is enabled only when idle with pending files, and stop only while
            // transferring. Both retry commands expect the DataGrid as their parameter and stay
            // disabled unless it has selected rows or any rows.
            StartDataTransferCommand = new RelayCommand(AcquirePaths, CanAcquirePaths);
            StopDataTransferCommand = new RelayCommand(ClearElements, TransformPaths);
            RetrySelectedFilesCommand = new RelayCommand(Filter, parameter => (parameter as DataGrid)?.SelectedItems.Count > 0);
            RetryAllFilesCommand = new RelayCommand(ExecuteHandlers, parameter => (parameter as DataGrid)?.Items.Count > 0);

            PendingFiles = new FastObservableCollection<DataTransferItemViewModel>();
            TransferredFiles = new FastObservableCollection<DataTransferItemViewModel>();
            IgnoredFiles = new FastObservableCollection<DataTransferItemViewModel>();
            FailedFiles = new FastObservableCollection<DataTransferItemViewModel>();
            // A single handler for all four collections re-announces every derived property,
            // because each of them depends on the collection counts.
            NotifyCollectionChangedEventHandler onCollectionChange = (o, n) => { OnPropertyChanged("TotalFiles"); OnPropertyChanged("TotalProgress"); OnPropertyChanged("EstimatedTime"); OnPropertyChanged("WindowTitle"); };
            PendingFiles.CollectionChanged += onCollectionChange;
            TransferredFiles.CollectionChanged += onCollectionChange;
            IgnoredFiles.CollectionChanged += onCollectionChange;
            FailedFiles.CollectionChanged += onCollectionChange;

            // Reset runs after the collections exist, because it clears them.
            Reset();
            
            // Raises the thread pool minimum to one more than the task cap, so that many threads
            // can start without the pool's gradual ramp-up.
            ThreadPool.SetMinThreads(_maximumTaskCount + 1, _maximumTaskCount + 1);
        }

        public DataTransferViewModel(Window owner, IStepController stepController, IDialogService dialogService, IDiskService diskService, ITalnotixService talnotixService)
            : this()
        {
            _modalOwner = owner;
            _stepController = stepController;
            _dialogService = dialogService;
            _diskService = diskService;
            _talnotixService = talnotixService;

            // Needs the step controller, so it is created only in this constructor;
            // ExecuteTransfer also relies on the services stored here.
            GoPreviousCommand = new RelayCommand(a => _stepController.GoPrevious(), a => !IsTransferring);
        }

        public void Reset()
        {
            // PendingFiles is left untouched, so the queued files survive a reset.
            TransferredFiles.Clear();
            IgnoredFiles.Clear();
            FailedFiles.Clear();

            IsTransferring = false;
            ElapsedTime = new TimeSpan();
            TransferredDataSize = 0;
            TotalDataSize = 0;
            DestinationPath = null;

            // The final localized no-limit entry is the value that RetrieveMaximumBandwidth maps
            // to 0.
            MaximumBandwidthValues = new ObservableCollection<string>(new string[]
            {
                "100Kbps", 
                "256Kbps", 
                "1Mbps",
                "10Mbps", 
                "100Mbps",
                "1Gbps",
                LR.DataTransferMaximumBandwidthNoLimit
            });

            LockMaximumBandwidth = !string.IsNullOrWhiteSpace(_maximumBandwidth);
            MaximumBandwidth = LockMaximumBandwidth ? _maximumBandwidth : LR.DataTransferMaximumBandwidthNoLimit;
        }

        public void Deserialize(string savedState)
        {
            if(savedState == null)
                return;
            
            // A null state keeps current values. Properties are read from the JSON by the same
            // names Serialize writes, and each member converts on assignment to the property type.
            dynamic jobject = JObject.Parse(savedState);

            DestinationPath = jobject.DestinationPath;
            TransferredDataSize = jobject.TransferredDataSize;
            TotalDataSize = jobject.TotalDataSize;
            ElapsedTime = jobject.ElapsedTime;
            IsTransferring = false; // Always reset.
            LockMaximumBandwidth = !string.IsNullOrWhiteSpace(_maximumBandwidth);
            // A configured bandwidth always overrides the saved choice.
            MaximumBandwidth = LockMaximumBandwidth ? _maximumBandwidth : jobject.MaximumBandwidth;
        }

        /// <summary>
        /// Writes every public readable property of this instance; Deserialize reads back only the
        /// destination, both sizes, elapsed time and bandwidth.
        /// </summary>
        public string Serialize()
        {
            // serialize JSON directly from a POCO
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Gets maximum bandwidth.
        /// </summary>
        private int RetrieveMaximumBandwidth(int mediaElement, bool updateord = false)
        {
            // Returns the bandwidth share for one transfer, where 0 means unlimited. The unlimited
            // entry, blank text and unparsable text (when not validating) all yield 0.
            string maximumBandwidth = MaximumBandwidth;
            if (string.IsNullOrWhiteSpace(maximumBandwidth) || maximumBandwidth.Equals(LR.DataTransferMaximumBandwidthNoLimit, StringComparison.Ordinal)) // Unlimited bandwidth.
            {
                return 0;
            }

            try
            {
                // Splits the parsed limit evenly over the divisor with integer truncation. For
                // example, a parsed 1,000,000 with three tasks already running and divisor 4 gives
                // 250,000 to the new task.
                int returnValue = ByteSize.Parse(maximumBandwidth.Trim()) / mediaElement;
                return returnValue;
            }
            catch (Exception exception)
            {
                // ExecuteTransfer passes true once before starting, so a malformed value reaches
                // the user as a message. The per-task calls pass false and fall back to 0.
                if (updateord)
                {
                    // Pass-through.
                    throw new ArgumentException(LR.DataTransferMaximumBandwidthFormatErrorMessage, exception);
                }
                else
                {
                    return 0;
                }
            }
        }

        private void RerunFiles(DataTransferItemViewModel[] config)
        {
            // The CanExecute checks enable these commands only when the grid parameter has rows,
            // so the array is non-null when it arrives through them. Each file is reset to Pending
            // with progress 0 and re-queued.
            foreach (DataTransferItemViewModel file in config)
            {
                OnDataTransferFileUpdate(file, DataTransferFileStatus.Pending);
                PendingFiles.Add(file);
                IgnoredFiles.Remove(file);
                FailedFiles.Remove(file);
            }
        }

        private static void OnDataTransferFileUpdate(DataTransferItemViewModel file, DataTransferFileStatus status, string message = null)
        {
            // Also handed to the uploader as its status callback. Terminal states show full
            // progress and any other state shows zero.
            file.Status = status;
            file.StatusMessage = message;
            switch (status)
            {
                case DataTransferFileStatus.Ignored:
                case DataTransferFileStatus.Failed:
                case DataTransferFileStatus.Transferred:
                    file.Progress = 1;
                    break;
                default:
                    file.Progress = 0;
                    break;
            }
        }

        private void OnTotalProgressUpdate()
        {
            // Handed to the uploader as its progress callback; the ElapsedTime setter also
            // refreshes EstimatedTime.
            ElapsedTime = _beforeElapsed + _stopWatch.Elapsed;
        }

        private string TransformElements()
        {
            // Produces the multi-line count summary written to the log at the start and end of
            // each run.
            return "Pending: " + PendingFiles.Count + "\r\nTransferred: " + TransferredFiles.Count + "\r\n" + "Ignored: " + IgnoredFiles.Count + "\r\nFailed: " + FailedFiles.Count;
        }

        private void DisplayFiles(DataTransferItemViewModel i)
        {
            // Collection changes are marshalled to the UI thread, because the collections are
            // bound and their change handler raises UI notifications.
            App.RunInUIThread(() =>
            {
                // Any status other than the three listed leaves the file in PendingFiles.
                switch (i.Status)
                {
                    case DataTransferFileStatus.Ignored: 
                        IgnoredFiles.Add(i); 
                        PendingFiles.Remove(i); 
                        break;
                    case DataTransferFileStatus.Failed: 
                        FailedFiles.Add(i); 
                        PendingFiles.Remove(i); 
                        break;
                    case DataTransferFileStatus.Transferred: 
                        TransferredFiles.Add(i); 
                        PendingFiles.Remove(i); 
                        break;
                }
            });
        }

        private Task<DataTransferItemViewModel> TransferFiles(DataTransferItemViewModel file, DataTransferItemUploader transferrer, int maximumBandwidth, CancellationToken cancellationToken)
        {
            // Runs one upload as a pool task that resolves to the file after it has been moved to
            // its outcome collection.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Blocking on Result holds this thread for the whole upload; LongRunning asks
                    // the scheduler for a dedicated thread instead of a pool thread.
                    DataTransferItemViewModel result = transferrer.TransferAsync(file, OnDataTransferFileUpdate, OnTotalProgressUpdate, maximumBandwidth, cancellationToken).Result;
                    if (result.Status == DataTransferFileStatus.Transferred && result.FileSize >= 0) // Empty files add no weight.
                    {
                        // Transfers run in parallel, so the sum is added atomically.
                        Interlocked.Add(ref _transferredDataSize, result.FileSize);
                        // Raised from the worker thread rather than through the setter, because
                        // the field was already updated atomically.
                        OnPropertyChanged("ReadableTransferredDataSize");
                    }

                    DisplayFiles(result);
                    return result;
                }
                catch (AggregateException ex)
                {
                    // Result wraps failures in AggregateException. Unwrapping lets
                    // ExecuteTransfer's catch clauses match OperationCanceledException and
                    // UnauthorizedAccessCoreException directly.
                    ex.UnwrapAggregatedException().Throw();
                    throw;
                }
            }, TaskCreationOptions.LongRunning);
        }

        private static bool ValidateMedia(DataTransferItemViewModel config)
        {
            // Strictly more than 67,108,864 bytes counts as a large file for the concurrency
            // limit.
            return config.FileSize > 64L * 1024 * 1024;
        }

        private async void ExecuteTransfer()
        {
            LimitedTaskPool<DataTransferItemViewModel> taskPool;
            CancellationToken token;
            DataTransferItemUploader transferrer;

            try
            {
                // Validates the bandwidth text before any state changes; on a bad format the user
                // sees the message and nothing starts.
                RetrieveMaximumBandwidth(1, true);
            }
            catch (Exception ex)
            {
                _dialogService.ShowMessageForException(_modalOwner, ex);
                return;
            }

            // Commands are refreshed so start and previous disable and stop enables for the
            // duration of the run.
            IsTransferring = true;
            StartDataTransferCommand.RaiseCanExecuteChanged();
            StopDataTransferCommand.RaiseCanExecuteChanged();
            GoPreviousCommand.RaiseCanExecuteChanged();

            _log.Info("Transmission parameters: " + TransformElements() + " [EB92A2FB-92BB-4EFE-A8C5-4FE789559A05]");
            _log.Info(string.Format("OverwriteExistingFiles={0} [4F8B0DB7-BC13-4B18-B686-D2A668BCFA57]", OverwriteExistingFiles));
            _log.Info(string.Format("UseMigrationMetadataFiles={0} [B085A5B7-C595-4939-846A-F60B29EE6D4E]", UseMigrationMetadataFiles));
            _log.Info("Destination path: " + DestinationPath + " [B20E227A-AD77-4180-96DE-630C579E55DB]");

            // Captured once, so every upload in this run targets the same path even if the
            // property changes.
            string destinationPath = DestinationPath;

            _cancellationTokenSource = new CancellationTokenSource();
            token = _cancellationTokenSource.Token;

            // One map is shared by the uploader for every file in the run.
            FolderIdMap mapper = new FolderIdMap(_diskService, _talnotixService, UseMigrationMetadataFiles);

            // Must be read before the stopwatch restarts, or the time from previous runs would be
            // lost.
            _beforeElapsed = ElapsedTime; // Remember from last run.
            _stopWatch.Restart();
            // Admits a file only if total running stays within the task cap and, for a large file,
            // running large files stay within the threshold. For example, with limits 16 and 4, a
            // fifth large file waits while small files can still start.
            taskPool = new LimitedTaskPool<DataTransferItemViewModel>((candidate, transferringFiles) =>
                transferringFiles.Length + 1 <= _maximumTaskCount &&
                (!ValidateMedia(candidate) || transferringFiles.Count(ValidateMedia) + 1 <= _pendingFilesThreshold));
            try
            {
                try
                {
                    using (transferrer = new DataTransferItemUploader(_diskService, _talnotixService, destinationPath, mapper)
                    {
                        OverwriteExistingFiles = OverwriteExistingFiles,
                        UseMigrationMetadataFiles = UseMigrationMetadataFiles
                    })
                    {
                        while (true)
                        {
                            // Checked once per pass; cancellation then leaves through the
                            // OperationCanceledException handler.
                            token.ThrowIfCancellationRequested();

                            // Queue pending transfers
                            KeyValuePair<DataTransferItemViewModel, Task<DataTransferItemViewModel>>[] transferringFiles = taskPool.Tasks;
                            bool queued = false;
                            // Examines up to cap plus threshold files per pass (16 + 4 = 20 in the
                            // default example), skipping those already in the pool.
                            foreach (DataTransferItemViewModel pendingFile in PendingFiles.Where(pf => transferringFiles.All(rf => rf.Key != pf) /* Already enqueued */).Take(_maximumTaskCount + _pendingFilesThreshold /* Process a batch to smooth out queue churning */))
                            {
                                // The divisor counts the file being added, so each new task gets
                                // the limit divided by the number that will be running.
                                queued |= taskPool.TryAdd(pendingFile, item => TransferFiles(item, transferrer, RetrieveMaximumBandwidth(taskPool.Tasks.Length + 1), token), token);
                            }

                            // Wait for transfers to terminate
                            if (!queued)
                            {
                                // Every remaining pending file is already in flight, so nothing
                                // more can be queued and the loop ends.
                                if (PendingFiles.Count <= taskPool.Tasks.Length)
                                {
                                    break;
                                }

                                try
                                {
                                    // On failure, remaining uploads are cancelled and drained
                                    // before the error propagates to the catch blocks below.
                                    await taskPool.WaitAny();
                                }
                                catch (Exception)
                                {
                                    // Cancel pending transfers.
                                    CancelCurrentTransfer();

                                    // Wait for ongoing transfers to complete, errored or cancelled.
                                    await taskPool.WaitAll();

                                    throw;
                                }
                            }
                            
                            // Any more pending transfers? If so, loop.
                            if (PendingFiles.Count > 0)
                            {
                                // Loops immediately to queue more; a pass that queues nothing
                                // waits on the pool instead.
                                continue;
                            }

                            // All done.
                            break;
                        }

                        // Wait for the last transfers to terminate (mostly to catch any final exceptions)
                        await taskPool.WaitAll();
                    }

                    // Played only when the run finishes without an exception.
                    SystemSounds.Asterisk.Play();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is logged as a warning only, with no dialog shown.
                    _log.Warn("Data transfer cancelled by user. [519C9D07-83A9-4397-BF7D-29D22CB6831F]");
                }
                catch (UnauthorizedAccessCoreException ex) // Typical catch cause.
                {
                    _dialogService.ShowMessageForException(_modalOwner, ex);
                    // Access errors send the user back to the login tab after the message.
                    _stepController.GoToTab(TabType.Login);
                }
                catch (Exception ex)
                {
                    _log.Error("Error grabbing paths [4419F2C1-32D5-462D-AB96-7E7E4748055C]", ex);
                    // Any other failure is logged and shown; files already moved keep their
                    // outcome.
                    _dialogService.ShowMessageForException(_modalOwner, ex);
                }
            }
            finally
            {
                // Runs on every exit path, so elapsed time is final and the commands are
                // re-enabled even after errors.
                OnTotalProgressUpdate();
                _stopWatch.Stop();
                IsTransferring = false;
                StartDataTransferCommand.RaiseCanExecuteChanged();
                StopDataTransferCommand.RaiseCanExecuteChanged();
                GoPreviousCommand.RaiseCanExecuteChanged();

                // Cancelling before disposal stops anything still holding the token. Clearing the
                // field then releases WaitForCancellation and turns CancelCurrentTransfer into a
                // no-op.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;

                _log.Info("Outcome: " + TransformElements() + " [3AF07AE0-A186-4BF0-ADBD-DC4247695E64]");
            }
        }

        #region Commands
        /// <summary>
        /// ExecuteTransfer is async void, so this returns at its first await and errors are handled
        /// inside it.
        /// </summary>
        private void AcquirePaths(object asset)
        {
            ExecuteTransfer();
        }

        private bool CanAcquirePaths(object key)
        {
            return !IsTransferring && PendingFiles.Count > 0;
        }

        private void ClearElements(object last)
        {
            CancelCurrentTransfer();
        }

        /// <summary>
        /// Stop is enabled only during a run.
        /// </summary>
        private bool TransformPaths(object ident)
        {
            return IsTransferring;
        }

        private void Filter(object value)
        {
            // Retries only the grid's selected rows.
            RerunFiles((value as DataGrid)?.SelectedItems.Cast<DataTransferItemViewModel>().ToArray());
        }

        private void ExecuteHandlers(object key)
        {
            // Retries every row the grid shows.
            RerunFiles((key as DataGrid)?.Items.Cast<DataTransferItemViewModel>().ToArray());
        }
        #endregion
    }
}
