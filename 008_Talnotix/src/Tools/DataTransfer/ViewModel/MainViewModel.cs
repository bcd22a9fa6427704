/*
 * Coordinates the tool's tabbed steps (login, source and destination, scan, data transfer), and
 * every move between them goes through GoToTab. On each move it snapshots or validates the step
 * being left, copies settings from earlier steps into later ones, and resets later steps whose
 * inputs changed. It mirrors the busy flags of the scan and transfer view models, so the
 * tab-enabled properties lock earlier tabs while work runs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Talnotix.Common.Log;
using Talnotix.Common.Utilities;
using Talnotix.Core.Contracts.Exceptions;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Core.Contracts.Utilities;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Properties;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public class MainViewModel : Bindable, IStepController
    {
        #region Static Fields

        private static readonly ILog _Log = Logger.Get();

        #endregion

        #region Fields

        private readonly Window _Owner;
        private readonly IDialogService _DialogService;
        private readonly IDiskService _DiskService;
        private readonly ITalnotixService _TalnotixService;

        /// <summary>
        /// Scan.LastScanTimestamp as it was when the user last left the Scan tab. The move from
        /// Scan to DataTransfer compares against it to detect a newer scan.
        /// </summary>
        private long _lastScanTimestamp;
        /// <summary>
        /// Serialized state and StateHash of the source/destination step, captured on entering that
        /// tab so that a rejected edit can be restored and a changed one detected.
        /// </summary>
        private string _sourceDestinationSettings;
        private string _sourceDestinationHash;

        #endregion

        #region Constructors

        public MainViewModel()
        {
        }

        public MainViewModel(Window owner, IDialogService dialogService, IDiskService diskService,
            ITalnotixService talnotixService, int maximumSupportedScanFileCount)
        {
            _Owner = owner;
            _DialogService = dialogService;
            _DiskService = diskService;
            _TalnotixService = talnotixService;
            Login = new LoginViewModel(owner, this, dialogService, talnotixService);
            SourceDestination = new SourceDestinationViewModel(this, dialogService, diskService, talnotixService);
            DataTransfer = new DataTransferViewModel(owner, this, dialogService, diskService, talnotixService);
            // Scan receives the same PendingFiles instance that the transfer step owns.
            Scan = new ScanViewModel(owner, this, dialogService, diskService, DataTransfer.PendingFiles,
                maximumSupportedScanFileCount);

            // These handlers copy the children's busy flags into IsScanning and IsTransferring.
            Scan.PropertyChanged += Scan_PropertyChanged;
            DataTransfer.PropertyChanged += DataTransfer_PropertyChanged;
        }

        #endregion

        #region Properties

        public int SelectedTabIndex
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        public LoginViewModel Login { get; }
        public SourceDestinationViewModel SourceDestination { get; }
        public ScanViewModel Scan { get; }
        public DataTransferViewModel DataTransfer { get; }

        public bool IsScanning
        {
            get { return Get<bool>(); }

            set
            {
                Set(value);
                // The derived tab-enabled names are raised so that bindings re-read them. Scanning
                // locks Login and SourceDestination but leaves the Scan tab usable.
                OnPropertyChanged("IsLoginTabEnabled");
                OnPropertyChanged("IsSourceDestinationTabEnabled");
            }
        }

        public bool IsTransferring
        {
            get { return Get<bool>(); }

            set
            {
                Set(value);
                OnPropertyChanged("IsLoginTabEnabled");
                OnPropertyChanged("IsSourceDestinationTabEnabled");
                // Transferring also locks the Scan tab.
                OnPropertyChanged("IsScanTabEnabled");
            }
        }

        /// <summary>
        /// Assumes TabType values equal tab indices, which the 0 to 3 check in GoToTab and the
        /// arithmetic in GoNext/GoPrevious rely on.
        /// </summary>
        private TabType CurrentTabType => (TabType) SelectedTabIndex;
        public bool IsLoginTabEnabled => !IsScanning && !IsTransferring;
        public bool IsSourceDestinationTabEnabled => !IsScanning && !IsTransferring;
        public bool IsScanTabEnabled => !IsTransferring;

        #endregion

        internal virtual async Task<bool> CloneConfiguration(string destinationPath)
        {
            // Runs on a pool thread and resolves the destination's folder id within a 59-second
            // timeout, then requires both Modify and Delete access.
            return await Task.Run(async () =>
            {
                try
                {
                    var dic = new FolderIdMap(_DiskService, _TalnotixService, false);
                    var tempPath = Path.GetTempPath();

                    using (var cs = new CancellationTokenSource(TimeSpan.FromSeconds(59)))
                    {
                        var newFolderId = dic.GetFolderId(destinationPath, tempPath, destinationPath, cs.Token);
                        var folderEntry = await _TalnotixService.GetFolderInfoAsync(new GetFolderInfoRequest
                        {
                            FolderId = newFolderId
                        }, cs.Token).ConfigureAwait(false);

                        return folderEntry.Access.Has(FolderAccess.Modify) && folderEntry.Access.Has(FolderAccess.Delete);
                    }
                }
                catch (AccessDeniedCoreException)
                {
                    // Only an explicit access denial returns false. Any other failure, including
                    // cancellation by the timeout, falls through to true and does not block the
                    // move to Scan.
                    return false;
                }
                catch (Exception)
                {
                    // ignored.
                }

                return true;
            }).ConfigureAwait(false);
        }

        public async void GoToTab(TabType targetTab)
        {
            // Out-of-range targets, such as GoPrevious on the first tab or GoNext on the last, are
            // silently ignored.
            if ((int) targetTab < 0 || (int) targetTab > 3)
            {
                return;
            }

            _Log.Info($"Changing from {CurrentTabType} to {targetTab}");

            // On entering the source/destination step, the tree is loaded if nothing is selected
            // yet, and the state is snapshotted before any edit.
            if (targetTab == TabType.SourceDestination)
            {
                if (!SourceDestination.SelectedSourceDirectories.Any())
                {
                    SourceDestination.LoadDirectoryTreeView(true);
                }

                _sourceDestinationSettings = SourceDestination.Serialize();
                _sourceDestinationHash = SourceDestination.StateHash;
            }

            if (CurrentTabType == TabType.SourceDestination)
            {
                SourceDestination.CollapseAllDirectoryItems();
                SourceDestination.ExpandAllDirectoryItems();
                SourceDestination.CompressTalnotixItems();

                // If a scan already exists and the state differs from the snapshot, the user must
                // confirm. OK resets Scan and DataTransfer; Cancel restores the snapshot and keeps
                // the user on this tab.
                if (Scan.IsReady && SourceDestination.StateHash != _sourceDestinationHash)
                {
                    if (_DialogService.ShowMessage(_Owner,
                        LR.SourceDestinationResetConfirmationMessage,
                        LR.Warning,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        _Log.Info("Resetting scan and data transfer windows.");
                        Scan.Reset();
                        DataTransfer.Reset();
                    }
                    else
                    {
                        SourceDestination.Deserialize(_sourceDestinationSettings);
                        _sourceDestinationHash = SourceDestination.StateHash;
                        return;
                    }
                }
            }

            if (CurrentTabType == TabType.SourceDestination && targetTab == TabType.Scan)
            {
                // The permission check runs only while no scan is ready, and a failure keeps the
                // user on the source/destination tab.
                if (!Scan.IsReady && !await CloneConfiguration(SourceDestination.SelectedDestinationPath))
                {
                    _DialogService.ShowMessage(_Owner,
                        LR.DestinationFolderDoesNotHaveEnoughPermissionsMessage,
                        LR.Warning,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                Scan.IgnoreFileNamePattern = Login.IgnoreFileNamePattern;
                Scan.SelectedDestinationPath = SourceDestination.SelectedDestinationPath;
                Scan.SelectedSourceDirectories = SourceDestination.SelectedSourceDirectories.OrderBy(sd => sd.FullName,
                    StringComparer.OrdinalIgnoreCase).ToArray();
                Scan.UseMigrationMetadataFiles = SourceDestination.UseMigrationMetadataFiles;

                // Without a configured limit, 10737418240 (10 × 1024³) is used.
                Scan.MaximumFileSize = Login.MaximumFileSize ?? 10737418240L;
            }
            else if (CurrentTabType == TabType.Scan && targetTab == TabType.DataTransfer)
            {
                // A differing timestamp means a scan ran after the user last left Scan, so
                // transfer state built on older results is discarded. On the first visit the field
                // is still 0.
                if (_lastScanTimestamp != Scan.LastScanTimestamp)
                {
                    _Log.Info(
                        "Resetting data transfer window as it has additional files or has less scan results that are being used in data transfer.");
                    DataTransfer.Reset();
                }

                DataTransfer.TotalDataSize = Scan.ScannedDataSize;
                DataTransfer.UseMigrationMetadataFiles = Scan.UseMigrationMetadataFiles;
                DataTransfer.DestinationPath = SourceDestination.SelectedDestinationPath;
                DataTransfer.OverwriteExistingFiles = SourceDestination.OverwriteExistingFiles;
            }

            if (CurrentTabType == TabType.Scan)
            {
                // This runs after the comparison above and records the timestamp on every
                // departure from Scan, whichever direction.
                _lastScanTimestamp = Scan.LastScanTimestamp;
            }

            // Reached only when no check returned early. Setting the bound index is what switches
            // the tab.
            SelectedTabIndex = (int) targetTab;
        }

        public void GoNext()
        {
            // No bounds check here, because GoToTab ignores indices outside 0 to 3.
            GoToTab((TabType) (SelectedTabIndex + 1));
        }

        public void GoPrevious()
        {
            GoToTab((TabType) (SelectedTabIndex - 1));
        }

        private void Scan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsScanning")
            {
                // Assigning through the property also raises the tab-enabled notifications.
                IsScanning = Scan.IsScanning;
            }
        }

        private void DataTransfer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTransferring")
            {
                IsTransferring = DataTransfer.IsTransferring;
            }
        }
    }
}
