using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Talnotix.Common.Extensions;
using Talnotix.Common.Log;
using Talnotix.Common.Utilities;
using Talnotix.Common.Windows;
using Talnotix.Core.Contracts;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Controls;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Properties;
using Talnotix.Tools.DataTransfer.Utilities;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public class SourceDestinationViewModel : Bindable
    {
        private static readonly ILog adapterDecorator = Logger.Get();

        private readonly IDialogService m_ObserverDecorator;

        private readonly IDiskService writerDecorator;

        private readonly ITalnotixService m_FactoryDecorator;

        private bool m_BroadcasterDecorator;

        private Window m_TagDecorator;

        private ICommand _IteratorDecorator;

        private ICommand importerDecorator;

        private ObservableCollection<ExtendedTreeViewItem<IDirectoryInfo>> m_ClientDecorator;

        private ObservableCollection<ExtendedTreeViewItem<FolderEntry>> advisorDecorator;

        private readonly ImageSource _WorkerDecorator;

        private readonly ImageSource instanceDecorator;

        private readonly ImageSource m_ProcDecorator;

        private readonly ImageSource _IssuerBridge;

        private readonly ImageSource _DecoratorBridge;

        public Window Owner
        {
            get
            {
                return m_TagDecorator;
            }

            set
            {
                m_TagDecorator = value;
            }
        }

        public bool IsReady
        {
            get
            {
                return !string.IsNullOrEmpty(SelectedSourcePath) && !string.IsNullOrEmpty(SelectedDestinationPath);
            }
        }

        public ICommand GoPreviousCommand
        {
            get
            {
                return _IteratorDecorator;
            }

            set
            {
                _IteratorDecorator = value;
            }
        }

        public ICommand GoNextCommand
        {
            get
            {
                return importerDecorator;
            }

            set
            {
                importerDecorator = value;
            }
        }

        public ObservableCollection<ExtendedTreeViewItem<IDirectoryInfo>> SourceItems
        {
            get
            {
                return m_ClientDecorator;
            }

            set
            {
                m_ClientDecorator = value;
            }
        }

        public ObservableCollection<ExtendedTreeViewItem<FolderEntry>> DestinationItems
        {
            get
            {
                return advisorDecorator;
            }

            set
            {
                advisorDecorator = value;
            }
        }

        public bool UseMigrationMetadataFiles
        {
            get
            {
                return Get<bool>();
            }

            set
            {
                Set<bool>(value);
            }
        }

        public bool OverwriteExistingFiles
        {
            get
            {
                return Get<bool>();
            }

            set
            {
                Set<bool>(value);
            }
        }

        public IDirectoryInfo[] SelectedSourceDirectories
        {
            get
            {
                if (SourceItems == null)
                {
                    return new IDirectoryInfo[0];
                }

                // Only items that show a check box and are checked count. This getter also writes
                // IncludeSubdirectories and BaseDirectoryPath onto the shared entity on every
                // read. A checked folder that is collapsed takes its whole subtree. An expanded
                // one leaves its children to be selected one by one.
                return VerifyIssuer(SourceItems).Where(ci => ci.ShowCheckBox && ci.IsChecked).Select(ti =>
                {
                    IDirectoryInfo a = ti.Entity;
                    a.IncludeSubdirectories = !ti.IsExpanded;
                    // The base path is the first parent, in GetParents order, that is not itself
                    // checked. Paths can then be made relative to the top of the checked run.
                    a.BaseDirectoryPath = ti.GetParents().First(pi => !pi.IsChecked).Entity.FullName;
                    return ti.Entity;
                }).ToArray();
            }
        }

        public string SelectedSourcePath
        {
            get
            {
                IDirectoryInfo[] a = SelectedSourceDirectories;

                if (!a.Any())
                {
                    return null;
                }

                if (a.Length != 1)
                {
                    // With several folders selected this returns a display message, not null.
                    // IsReady is therefore still true when more than one folder is chosen.
                    return LR.SourceMultipleDirectoriesSelectedMessage;
                }

                return a.First().FullName;
            }
        }

        public string SelectedDestinationPath
        {
            get
            {
                return Get<string>();
            }

            set
            {
                Set<string>(value);
            }
        }

        public string StateHash
        {
            get
            {
                return new ViewModelEntity(this).StateHash;
            }
        }

        public SourceDestinationViewModel()
        {
            _WorkerDecorator = LR.DiskIcon.ToImageSource();
            instanceDecorator = LR.CommonFolderIcon.ToImageSource();
            m_ProcDecorator = LR.PersonalFolderIcon.ToImageSource();
            _IssuerBridge = LR.ProjectFolderIcon.ToImageSource();
            _DecoratorBridge = LR.SharedFolderIcon.ToImageSource();
            SourceItems = new ObservableCollection<ExtendedTreeViewItem<IDirectoryInfo>>();
            DestinationItems = new ObservableCollection<ExtendedTreeViewItem<FolderEntry>>();
            // Reset runs before the CollectionChanged handler is attached, so clearing here raises
            // no selection change.
            Reset();
            SourceItems.CollectionChanged += CancelDecorator;
        }

        public SourceDestinationViewModel(IStepController stepController, IDialogService dialogService, IDiskService diskService, ITalnotixService talnotixService) : this()
        {
            m_ObserverDecorator = dialogService;
            writerDecorator = diskService;
            m_FactoryDecorator = talnotixService;
            // Next is enabled only while both a source and a destination are chosen.
            GoNextCommand = new RelayCommand(c => stepController.GoNext(), p => IsReady);
            GoPreviousCommand = new RelayCommand(c => stepController.GoPrevious());
        }

        public void CollapseAllDirectoryItems()
        {
            foreach (ExtendedTreeViewItem<IDirectoryInfo> i in VerifyIssuer(SourceItems).Where(ti => ti.IsExpanded))
            {
                i.IsExpanded = false;
            }
        }

        public void ExpandAllDirectoryItems()
        {
            foreach (ExtendedTreeViewItem<IDirectoryInfo> i in VerifyIssuer(SourceItems).Where(ti => !ti.IsExpanded && ti.IsLoaded))
            {
                i.IsExpanded = true;
            }
        }

        public void CompressTalnotixItems()
        {
            // Nothing is pruned when no destination item is selected.
            ExtendedTreeViewItem<FolderEntry> a = VerifyIssuer(DestinationItems).FirstOrDefault(i => i.IsSelected);

            if (a != null)
            {
                ExtendedTreeViewItem<FolderEntry>[] b = a.GetParents().ToArray();

                foreach (ExtendedTreeViewItem<FolderEntry> facade in VerifyIssuer(DestinationItems))
                {
                    if (facade.IsExpanded && b.All(i => i.Entity != facade.Entity))
                    {
                        facade.ResetItems();
                    }
                }
            }
        }

        internal static IEnumerable<ExtendedTreeViewItem<T>> SetupIssuer<T>(ItemCollection instance)
        {
            // Items may hold content that is not a tree item. This filter keeps only
            // ExtendedTreeViewItem<T> entries.
            return instance.Cast<object>().Where(o => o is ExtendedTreeViewItem<T>).Cast<ExtendedTreeViewItem<T>>();
        }

        private static IEnumerable<ExtendedTreeViewItem<T>> VerifyIssuer<T>(IEnumerable<ExtendedTreeViewItem<T>> item)
        {
            // This walks the whole loaded tree breadth-first. Children that are not loaded are not
            // visited.
            return item.FlattenBfs(i => SetupIssuer<T>(i.Items));
        }

        private void CustomizeIssuer<T>(ExtendedTreeViewItem<T> i)
        {
            if (!m_BroadcasterDecorator)
            {
                if (i != null)
                {
                    try
                    {
                        // Bubbling sets the check boxes of parents and children. That raises
                        // Checked and Unchecked again, which call back into this method. The flag
                        // stops the recursion, and finally clears it even if bubbling throws.
                        m_BroadcasterDecorator = true;
                        i.BubbleTreeViewItemCheckBoxUp<T>();
                        i.BubbleTreeViewItemCheckBoxDown<T>();
                    }
                    finally
                    {
                        m_BroadcasterDecorator = false;
                    }
                }

                // This is raised once, after the whole cascade, and also when called with null
                // from CollectionChanged.
                OnPropertyChanged(nameof(SelectedSourceDirectories));
                OnPropertyChanged(nameof(SelectedSourcePath));
            }
        }

        private static void ManageIssuer(ExtendedTreeViewItem<IDirectoryInfo> v)
        {
            if (!v.IsExpanded)
            {
                // On collapse, the loaded children are dropped when the helper reports they all
                // share one check state. The collapsed node then stands for its subtree, which
                // matches IncludeSubdirectories in SelectedSourceDirectories.
                if (v.CheckTreeViewItemsHaveSameState<IDirectoryInfo, bool?>(null, ci => ci.ShowCheckBox && ci.IsChecked))
                {
                    v.ResetItems();
                }
            }
        }

        public void Reset()
        {
            OverwriteExistingFiles = true;
            UseMigrationMetadataFiles = false;
            SourceItems.Clear();
            DestinationItems.Clear();
        }

        public void Deserialize(string savedState)
        {
            ViewModelEntity entity = savedState?.FromJson<ViewModelEntity>();

            if (entity == null)
            {
                return;
            }

            UseMigrationMetadataFiles = entity.UseMigrationMetadataFiles;
            OverwriteExistingFiles = entity.OverwriteExistingFiles;

            if (entity.SourceItems?.Items != null && entity.SourceItems.Items.Any())
            {
                // The flag stops the check box and CollectionChanged handlers from bubbling while
                // restored items are added. Without it, parent and child states would overwrite
                // the per-item states being restored. The property change is raised by hand at the
                // end instead.
                m_BroadcasterDecorator = true;

                try
                {
                    SourceItems.Clear();
                    RevertIssuer(null, entity.SourceItems.Items);
                }
                finally
                {
                    m_BroadcasterDecorator = false;
                }
            }

            // A saved state with no destination items leaves the current destination tree as it
            // is.
            if (entity.DestinationItems?.Items != null && entity.DestinationItems.Items.Any())
            {
                DestinationItems.Clear();
                NewDecorator(null, entity.DestinationItems.Items);
            }

            SelectedDestinationPath = entity.SelectedDestinationPath;
            OnPropertyChanged(nameof(SelectedSourceDirectories));
            OnPropertyChanged(nameof(SelectedSourcePath));
            OnPropertyChanged(nameof(SelectedDestinationPath));
        }

        public string Serialize()
        {
            // Collapsing first lets ManageIssuer prune subtrees with a uniform check state.
            // Re-expanding only the loaded items brings back the open branches. The snapshot
            // records IsLoaded as IsExpanded, so this order decides what is saved.
            CollapseAllDirectoryItems();
            ExpandAllDirectoryItems();
            // Expanded destination branches that are not on the path to the selected folder are
            // reset, so they are not stored.
            CompressTalnotixItems();
            return new ViewModelEntity(this).ToJson();
        }

        private Task<IDirectoryInfo[]> PrintIssuer(ExtendedTreeViewItem<IDirectoryInfo> v)
        {
            try
            {
                // The disk call is synchronous and is only wrapped in a completed task. Any
                // failure is caught here, logged, and turned into a null result. Access denied is
                // also shown to the user as a warning.
                return Task.FromResult(writerDecorator.GetDirectories(v.Entity));
            }
            catch (Exception e)
            {
                if (e is UnauthorizedAccessException)
                {
                    string a = string.Format(LR.ScanAccessDeniedExceptionMessageFormat, v.Entity.FullName);
                    m_ObserverDecorator.ShowMessage(v.GetParentControl<Window>(), a, LR.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                adapterDecorator.Error("IDirectoryInfoSelector->ScanDirectories(" + v.Entity.FullName + ")", e);
                return Task.FromResult<IDirectoryInfo[]>(null);
            }
        }

        private void ValidateIssuer(ExtendedTreeViewItem<IDirectoryInfo> config, ExtendedTreeViewItem<IDirectoryInfo> result)
        {
            // This is true only for a rooted path no longer than the volume separator string,
            // which is one character. For example, "\" gives true and "C:\" gives false.
            if (!result.ShowCheckBox && !FlushIssuer(result.Entity.FullName))
            {
                result.ShowCheckBox = true;
            }

            if (result.ShowCheckBox)
            {
                result.CheckBox.Checked += ResetDecorator;
                result.CheckBox.Unchecked += FindDecorator;
            }

            result.Collapsed += (sender, args) => ManageIssuer(args.OriginalSource as ExtendedTreeViewItem<IDirectoryInfo>);

            // A newly loaded child takes its parent's check state, but only when the parent shows
            // a check box.
            if (config != null && config.ShowCheckBox)
            {
                result.IsChecked = config.IsChecked;
            }
        }

        private static bool FlushIssuer(string first)
        {
            return Path.IsPathRooted(first) && !(first.Length > Path.VolumeSeparatorChar.ToString().Length);
        }

        private ImageSource CountIssuer(ExtendedTreeViewItem<IDirectoryInfo> reference)
        {
            // Entries that pass FlushIssuer get the disk icon, and all others get the folder icon.
            if (!FlushIssuer(reference.Entity.FullName))
            {
                return instanceDecorator;
            }

            return _WorkerDecorator;
        }

        private ExtendedTreeViewItem<IDirectoryInfo> SelectIssuer(IDirectoryInfo res, bool deletepred = true)
        {
            return new ExtendedTreeViewItem<IDirectoryInfo>(res, PrintIssuer, ValidateIssuer, CountIssuer, CountIssuer, LR.Loading, deletepred);
        }

        private void RevertIssuer(ItemCollection spec, IEnumerable<TreeViewItemEntity<IDirectoryInfo, DirectoryInfoEntity>> ivk)
        {
            foreach (TreeViewItemEntity<IDirectoryInfo, DirectoryInfoEntity> treeViewItemEntity in ivk)
            {
                // The last argument is false for items saved as expanded, because their children
                // are rebuilt from the saved state below.
                ExtendedTreeViewItem<IDirectoryInfo> c = SelectIssuer(new SourceDirectoryInfo(treeViewItemEntity.Entity.Path), !treeViewItemEntity.IsExpanded);
                c.ShowCheckBox = !FlushIssuer(treeViewItemEntity.Entity.Path);
                c.IsChecked = treeViewItemEntity.IsChecked;
                c.IsExpanded = treeViewItemEntity.IsExpanded;
                // A null parent keeps the restored IsChecked, since ValidateIssuer copies state
                // only from a non-null parent. The check box handlers are still attached.
                ValidateIssuer(null, c);

                if (spec != null)
                {
                    spec.Add(c);
                }
                else
                {
                    SourceItems.Add(c);
                }

                if (treeViewItemEntity.Items != null && treeViewItemEntity.Items.Any())
                {
                    RevertIssuer(c.Items, treeViewItemEntity.Items);
                }
            }
        }

        public void LoadDirectoryTreeView(bool reload)
        {
            // Without reload, an existing tree is kept. With reload, it is rebuilt from the drive
            // roots and any checked state is lost.
            if (SourceItems.Any() && !reload)
            {
                return;
            }

            SourceItems.Clear();

            foreach (IDirectoryInfo i in writerDecorator.GetDriveRootDirectories())
            {
                try
                {
                    // A root that fails to build is logged and skipped, so the other drives still
                    // appear.
                    SourceItems.Add(SelectIssuer(i));
                }
                catch (Exception e)
                {
                    adapterDecorator.Error("LoadDirectoryTreeView(bool reload)", e);
                }
            }
        }

        private async Task<FolderEntry[]> FillDecorator(ExtendedTreeViewItem<FolderEntry> item)
        {
            try
            {
                // Each folder listing is cancelled after 59 seconds. The timeout, like any other
                // failure, is logged and gives null.
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(59)))
                {
                    EnumerationResponse a = await m_FactoryDecorator.EnumerateFileSystemEntriesAsync(new EnumerateFileSystemEntriesRequest() {FolderId = item.Entity.Id, Type = FileSystemEnumerationType.FolderOnly}, cts.Token);

                    // Only folders are listed, so every entry is a FolderEntry. The ordinal sort
                    // keeps the order stable and independent of culture.
                    return a.Entries.Cast<FolderEntry>().OrderBy(i => i.Name, StringComparer.Ordinal).ToArray();
                }
            }
            catch (Exception e)
            {
                adapterDecorator.Error("FillTalnotixTreeView(TreeViewItem i)->" + item.Entity.Id + ")", e);
                return null;
            }
        }

        private ImageSource ChangeDecorator(ExtendedTreeViewItem<FolderEntry> spec)
        {
            // Inbox and home folders use the personal icon, and public roots and rooms use the
            // project icon. Domain, collaboration and rooms roots use the shared icon. Any other
            // type uses the plain folder icon.
            switch (spec.Entity.Type)
            {
                case FolderType.Inbox:
                case FolderType.UserHomeDirectory:
                    return m_ProcDecorator;

                case FolderType.PublicDomainRoot:
                case FolderType.Room:
                    return _IssuerBridge;

                case FolderType.DomainSysVol:
                case FolderType.UserToUserCollaborationRoot:
                case FolderType.PrivateDomainRoot:
                case FolderType.RoomsRoot:
                    return _DecoratorBridge;

                default:
                    return instanceDecorator;
            }
        }

        private ExtendedTreeViewItem<FolderEntry> AwakeDecorator(FolderEntry reference, bool connectionstop = true)
        {
            return new ExtendedTreeViewItem<FolderEntry>(reference, FillDecorator, (p, i) => { }, ChangeDecorator, ChangeDecorator, LR.Loading, connectionstop);
        }

        private void NewDecorator(ItemCollection init, IEnumerable<TreeViewItemEntity<FolderEntry, FolderEntry>> counter)
        {
            foreach (TreeViewItemEntity<FolderEntry, FolderEntry> treeViewItemEntity in counter)
            {
                ExtendedTreeViewItem<FolderEntry> c = AwakeDecorator(treeViewItemEntity.Entity, !treeViewItemEntity.IsExpanded);

                c.IsExpanded = treeViewItemEntity.IsExpanded;
                c.IsSelected = treeViewItemEntity.IsSelected;

                if (init != null)
                {
                    init.Add(c);
                }
                else
                {
                    DestinationItems.Add(c);
                }

                if (treeViewItemEntity.Items != null && treeViewItemEntity.Items.Any())
                {
                    NewDecorator(c.Items, treeViewItemEntity.Items);
                }
            }
        }

        public void LoadTalnotixTreeView(bool reload)
        {
            if (DestinationItems.Any() && !reload)
            {
                return;
            }

            DestinationItems.Clear();

            try
            {
                // The root node is built locally with the fixed root id. Its children are fetched
                // when it is expanded.
                FolderEntry a = new FolderEntry() {Attributes = FileAttributes.Directory, Name = LR.Talnotix, Id = Constants.RootFolderId};
                DestinationItems.Add(AwakeDecorator(a));
            }
            catch (Exception e)
            {
                adapterDecorator.Error("LoadTalnotixTreeView(bool reload)", e);
            }
        }

        private void CancelDecorator(object sender, NotifyCollectionChangedEventArgs e)
        {
            CustomizeIssuer<IDirectoryInfo>(null);
        }

        private void ResetDecorator(object sender, RoutedEventArgs e)
        {
            CustomizeIssuer(((DependencyObject)sender).GetParentControl<ExtendedTreeViewItem<IDirectoryInfo>>());
        }

        private void FindDecorator(object sender, RoutedEventArgs e)
        {
            CustomizeIssuer(((DependencyObject)sender).GetParentControl<ExtendedTreeViewItem<IDirectoryInfo>>());
        }

        public class TreeViewItemEntity<TSource, TEntity>
        {
            public bool IsExpanded { get; set; }

            public bool IsChecked { get; set; }

            public bool IsSelected { get; set; }

            public TEntity Entity { get; set; }

            public TreeViewItemEntity<TSource, TEntity>[] Items { get; set; }

            public string StateHash
            {
                get
                {
                    // Entries are sorted before hashing, so tree order does not change the hash.
                    // Only the entity text and the checked state are included, so expanding or
                    // selecting does not change it.
                    return string.Join(Environment.NewLine, this.FlattenBfs(i => i.Items ?? Enumerable.Empty<TreeViewItemEntity<TSource, TEntity>>()).Select(i => i.Entity + Environment.NewLine + i.IsChecked).OrderBy(i => i)).Md5();
                }
            }

            public TreeViewItemEntity()
            {
            }

            public TreeViewItemEntity(ExtendedTreeViewItem<TSource> treeViewItem, Func<TSource, TEntity> converterFunc)
            {
                // IsExpanded is stored from IsLoaded, not from the visual expanded state. A loaded
                // but collapsed node is restored as expanded.
                IsExpanded = treeViewItem.IsLoaded;
                IsChecked = treeViewItem.IsChecked;
                IsSelected = treeViewItem.IsSelected;
                Entity = converterFunc(treeViewItem.Entity);

                if (treeViewItem.HasItems)
                {
                    // Only children that are tree items are saved. Anything else in Items is
                    // skipped by SetupIssuer.
                    this.Items = SetupIssuer<TSource>(treeViewItem.Items).Select(i => new TreeViewItemEntity<TSource, TEntity>(i, converterFunc)).ToArray();
                }
            }
        }

        public class DirectoryInfoEntity
        {
            public string Path { get; set; }

            public DirectoryInfoEntity()
            {
            }

            public DirectoryInfoEntity(string path)
            {
                Path = path;
            }

            public override string ToString() => Path;
        }

        public class ViewModelEntity
        {
            public bool UseMigrationMetadataFiles { get; set; }

            public string SelectedDestinationPath { get; set; }

            public bool OverwriteExistingFiles { get; set; }

            public TreeViewItemEntity<IDirectoryInfo, DirectoryInfoEntity> SourceItems { get; set; }

            public TreeViewItemEntity<FolderEntry, FolderEntry> DestinationItems { get; set; }

            public string StateHash
            {
                get
                {
                    // The compared state joins both tree hashes, the two flags and the destination
                    // path, one per line.
                    return SourceItems.StateHash + Environment.NewLine + DestinationItems.StateHash + Environment.NewLine + UseMigrationMetadataFiles.ToString() + Environment.NewLine + OverwriteExistingFiles.ToString() + Environment.NewLine + SelectedDestinationPath;
                }
            }

            public ViewModelEntity()
            {
            }

            public ViewModelEntity(SourceDestinationViewModel viewModel)
            {
                OverwriteExistingFiles = viewModel.OverwriteExistingFiles;
                SelectedDestinationPath = viewModel.SelectedDestinationPath;
                UseMigrationMetadataFiles = viewModel.UseMigrationMetadataFiles;
                SourceItems = new TreeViewItemEntity<IDirectoryInfo, DirectoryInfoEntity>() {Items = viewModel.SourceItems.Select(i => new TreeViewItemEntity<IDirectoryInfo, DirectoryInfoEntity>(i, di => new DirectoryInfoEntity(di.FullName))).ToArray()};
                DestinationItems = new TreeViewItemEntity<FolderEntry, FolderEntry>() {Items = viewModel.DestinationItems.Select(i => new TreeViewItemEntity<FolderEntry, FolderEntry>(i, di => di)).ToArray()};
            }
        }
    }
}
