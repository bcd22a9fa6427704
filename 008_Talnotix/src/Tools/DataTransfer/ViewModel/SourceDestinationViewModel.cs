/*
 * Backs a step with two trees: local source directories with check boxes, and service destination
 * folders from which one path is chosen. Source items start from drive roots and load
 * subdirectories through the disk service. Destination items start from one root folder and load
 * subfolders through the service under a timeout. Check box events go through BubbleCheckState,
 * which spreads state up and down and raises notices for the derived selection properties. A
 * shared flag guards that path, and Deserialize sets the same flag. Serialize trims both trees and
 * writes them, the flags and the destination path as JSON through ViewModelEntity, and Deserialize
 * rebuilds the trees from that JSON.
 */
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
        private static readonly ILog s_Log = Logger.Get();

        private readonly IDialogService m_DialogService;

        private readonly IDiskService m_DiskService;

        private readonly ITalnotixService m_TalnotixService;

        /// <summary>
        /// Set while check state is being spread or a saved tree is restored. BubbleCheckState does
        /// nothing while it is true, so the Checked and Unchecked events that propagation itself
        /// raises do not start a nested pass.
        /// </summary>
        private bool m_IsBubbling;

        private Window m_Owner;

        private ICommand m_GoPreviousCommand;

        private ICommand m_GoNextCommand;

        private ObservableCollection<ExtendedTreeViewItem<IDirectoryInfo>> m_SourceItems;

        private ObservableCollection<ExtendedTreeViewItem<FolderEntry>> m_DestinationItems;

        /// <summary>
        /// The icons are converted once in the constructor, and the icon selectors hand the same
        /// instances to every tree item.
        /// </summary>
        private readonly ImageSource m_DiskIcon;

        private readonly ImageSource m_FolderIcon;

        private readonly ImageSource m_PersonalFolderIcon;

        private readonly ImageSource m_ProjectFolderIcon;

        private readonly ImageSource m_SharedFolderIcon;

        public Window Owner
        {
            get
            {
                return m_Owner;
            }

            set
            {
                m_Owner = value;
            }
        }

        /// <summary>
        /// True when both paths are non-empty. SelectedSourcePath returns a message rather than
        /// null when several directories are checked, so checking two directories also makes this
        /// true. GoNextCommand uses this as its can-execute test.
        /// </summary>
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
                return m_GoPreviousCommand;
            }

            set
            {
                m_GoPreviousCommand = value;
            }
        }

        public ICommand GoNextCommand
        {
            get
            {
                return m_GoNextCommand;
            }

            set
            {
                m_GoNextCommand = value;
            }
        }

        public ObservableCollection<ExtendedTreeViewItem<IDirectoryInfo>> SourceItems
        {
            get
            {
                return m_SourceItems;
            }

            set
            {
                m_SourceItems = value;
            }
        }

        public ObservableCollection<ExtendedTreeViewItem<FolderEntry>> DestinationItems
        {
            get
            {
                return m_DestinationItems;
            }

            set
            {
                m_DestinationItems = value;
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

        /// <summary>
        /// Walks every loaded source item breadth first and keeps those showing a checked check
        /// box. Each kept entity is changed in place before it is returned: IncludeSubdirectories
        /// is set when the item is collapsed, and BaseDirectoryPath becomes the FullName of the
        /// first unchecked item that GetParents yields. Every read therefore rewrites those two
        /// values on the shared entities.
        /// </summary>
        public IDirectoryInfo[] SelectedSourceDirectories
        {
            get
            {
                if (SourceItems == null)
                {
                    return new IDirectoryInfo[0];
                }

                return GetAllTreeViewItems(SourceItems).Where(ci => ci.ShowCheckBox && ci.IsChecked).Select(ti =>
                {
                    IDirectoryInfo a = ti.Entity;
                    a.IncludeSubdirectories = !ti.IsExpanded;
                    a.BaseDirectoryPath = ti.GetParents().First(pi => !pi.IsChecked).Entity.FullName;
                    return ti.Entity;
                }).ToArray();
            }
        }

        /// <summary>
        /// Recomputed on each read. It is null with nothing checked, the FullName with exactly one
        /// directory checked, and a fixed message string with two or more.
        /// </summary>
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

        /// <summary>
        /// Builds a fresh snapshot on every read. The hash covers check states, both flags and the
        /// destination path, but not expansion or selection.
        /// </summary>
        public string StateHash
        {
            get
            {
                return new ViewModelEntity(this).StateHash;
            }
        }

        /// <summary>
        /// Reset runs before the CollectionChanged handler is attached, so clearing the new
        /// collections during construction does not reach BubbleCheckState.
        /// </summary>
        public SourceDestinationViewModel()
        {
            m_DiskIcon = LR.DiskIcon.ToImageSource();
            m_FolderIcon = LR.CommonFolderIcon.ToImageSource();
            m_PersonalFolderIcon = LR.PersonalFolderIcon.ToImageSource();
            m_ProjectFolderIcon = LR.ProjectFolderIcon.ToImageSource();
            m_SharedFolderIcon = LR.SharedFolderIcon.ToImageSource();
            SourceItems = new ObservableCollection<ExtendedTreeViewItem<IDirectoryInfo>>();
            DestinationItems = new ObservableCollection<ExtendedTreeViewItem<FolderEntry>>();
            Reset();
            SourceItems.CollectionChanged += OnSourceItemsChanged;
        }

        /// <summary>
        /// The parameterless constructor runs first to create the collections and icons. Going
        /// forward is enabled only while IsReady holds, and going back is always allowed.
        /// </summary>
        public SourceDestinationViewModel(IStepController stepController, IDialogService dialogService, IDiskService diskService, ITalnotixService talnotixService) : this()
        {
            m_DialogService = dialogService;
            m_DiskService = diskService;
            m_TalnotixService = talnotixService;
            GoNextCommand = new RelayCommand(c => stepController.GoNext(), p => IsReady);
            GoPreviousCommand = new RelayCommand(c => stepController.GoPrevious());
        }

        /// <summary>
        /// Collapsing raises each item's Collapsed event, which gives OnSourceItemCollapsed the
        /// chance to reset that item's children.
        /// </summary>
        public void CollapseAllDirectoryItems()
        {
            foreach (ExtendedTreeViewItem<IDirectoryInfo> i in GetAllTreeViewItems(SourceItems).Where(ti => ti.IsExpanded))
            {
                i.IsExpanded = false;
            }
        }

        /// <summary>
        /// Only items that report IsLoaded are expanded again. Any other collapsed item stays
        /// collapsed.
        /// </summary>
        public void ExpandAllDirectoryItems()
        {
            foreach (ExtendedTreeViewItem<IDirectoryInfo> i in GetAllTreeViewItems(SourceItems).Where(ti => !ti.IsExpanded && ti.IsLoaded))
            {
                i.IsExpanded = true;
            }
        }

        /// <summary>
        /// Takes the first selected destination item in breadth-first order and gathers its
        /// parents. Every expanded item whose entity is not among those parents is reset, so
        /// expanded branches off the selection's ancestry are dropped. With no selected item
        /// nothing changes.
        /// </summary>
        public void CompressTalnotixItems()
        {
            ExtendedTreeViewItem<FolderEntry> a = GetAllTreeViewItems(DestinationItems).FirstOrDefault(i => i.IsSelected);

            if (a != null)
            {
                ExtendedTreeViewItem<FolderEntry>[] b = a.GetParents().ToArray();

                foreach (ExtendedTreeViewItem<FolderEntry> facade in GetAllTreeViewItems(DestinationItems))
                {
                    if (facade.IsExpanded && b.All(i => i.Entity != facade.Entity))
                    {
                        facade.ResetItems();
                    }
                }
            }
        }

        /// <summary>
        /// An ItemCollection may hold objects other than ExtendedTreeViewItem&lt;T&gt;. Only those
        /// entries are returned, in collection order.
        /// </summary>
        internal static IEnumerable<ExtendedTreeViewItem<T>> GetTreeViewItems<T>(ItemCollection items)
        {
            return items.Cast<object>().Where(o => o is ExtendedTreeViewItem<T>).Cast<ExtendedTreeViewItem<T>>();
        }

        /// <summary>
        /// Yields the given items and all their loaded descendants breadth first, using
        /// GetTreeViewItems to find each item's children.
        /// </summary>
        private static IEnumerable<ExtendedTreeViewItem<T>> GetAllTreeViewItems<T>(IEnumerable<ExtendedTreeViewItem<T>> item)
        {
            return item.FlattenBfs(i => GetTreeViewItems<T>(i.Items));
        }

        /// <summary>
        /// With a null item only the notices for the two derived selection properties are raised,
        /// which is what every source collection change does. The finally block clears the flag
        /// even if propagation throws, so later check events are still handled.
        /// </summary>
        private void BubbleCheckState<T>(ExtendedTreeViewItem<T> i)
        {
            if (!m_IsBubbling)
            {
                if (i != null)
                {
                    try
                    {
                        m_IsBubbling = true;
                        i.BubbleTreeViewItemCheckBoxUp<T>();
                        i.BubbleTreeViewItemCheckBoxDown<T>();
                    }
                    finally
                    {
                        m_IsBubbling = false;
                    }
                }

                OnPropertyChanged(nameof(SelectedSourceDirectories));
                OnPropertyChanged(nameof(SelectedSourcePath));
            }
        }

        /// <summary>
        /// Collapsed is a routed event, so the handler added in SetUpSourceItem passes the
        /// OriginalSource, the item that actually collapsed. When the helper reports that the
        /// item's tree items share one state under ShowCheckBox &amp;&amp; IsChecked, ResetItems is
        /// called. A mixed state leaves the children as they are.
        /// </summary>
        private static void OnSourceItemCollapsed(ExtendedTreeViewItem<IDirectoryInfo> v)
        {
            if (!v.IsExpanded)
            {
                if (v.CheckTreeViewItemsHaveSameState<IDirectoryInfo, bool?>(null, ci => ci.ShowCheckBox && ci.IsChecked))
                {
                    v.ResetItems();
                }
            }
        }

        /// <summary>
        /// Sets Overwrite on and migration metadata off, and empties both trees. After
        /// construction, clearing SourceItems fires the change handler and refreshes the selection
        /// notices.
        /// </summary>
        public void Reset()
        {
            OverwriteExistingFiles = true;
            UseMigrationMetadataFiles = false;
            SourceItems.Clear();
            DestinationItems.Clear();
        }

        /// <summary>
        /// A null saved state, or one that yields no entity, changes nothing. Both flags and the
        /// destination path are always taken from the snapshot. Each tree is replaced only when the
        /// snapshot holds items for it; otherwise the current tree is kept.
        /// </summary>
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
                // The flag stays raised while rebuilding, so the check and collection events
                // caused by the restore do not spread state over the saved values. The selection
                // notices are raised once at the end instead.
                m_IsBubbling = true;

                try
                {
                    SourceItems.Clear();
                    RestoreSourceItems(null, entity.SourceItems.Items);
                }
                finally
                {
                    m_IsBubbling = false;
                }
            }

            if (entity.DestinationItems?.Items != null && entity.DestinationItems.Items.Any())
            {
                DestinationItems.Clear();
                RestoreDestinationItems(null, entity.DestinationItems.Items);
            }

            SelectedDestinationPath = entity.SelectedDestinationPath;
            OnPropertyChanged(nameof(SelectedSourceDirectories));
            OnPropertyChanged(nameof(SelectedSourcePath));
            OnPropertyChanged(nameof(SelectedDestinationPath));
        }

        public string Serialize()
        {
            // Collapsing first lets OnSourceItemCollapsed prune subtrees with a uniform check state.
            // Re-expanding only the loaded items brings back the open branches. The snapshot
            // records IsLoaded as IsExpanded, so this order decides what is saved.
            CollapseAllDirectoryItems();
            ExpandAllDirectoryItems();
            CompressTalnotixItems();
            return new ViewModelEntity(this).ToJson();
        }

        /// <summary>
        /// The disk call is synchronous, so its result or failure is wrapped in a completed task.
        /// Any exception gives a null result and is logged. An access-denied error also shows a
        /// warning in the window that contains the item.
        /// </summary>
        private Task<IDirectoryInfo[]> GetSourceSubdirectories(ExtendedTreeViewItem<IDirectoryInfo> v)
        {
            try
            {
                return Task.FromResult(m_DiskService.GetDirectories(v.Entity));
            }
            catch (Exception e)
            {
                if (e is UnauthorizedAccessException)
                {
                    string a = string.Format(LR.ScanAccessDeniedExceptionMessageFormat, v.Entity.FullName);
                    m_DialogService.ShowMessage(v.GetParentControl<Window>(), a, LR.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                s_Log.Error("IDirectoryInfoSelector->ScanDirectories(" + v.Entity.FullName + ")", e);
                return Task.FromResult<IDirectoryInfo[]>(null);
            }
        }

        /// <summary>
        /// Runs for each source item that is built or restored. Items that fail IsDriveRoot get a
        /// check box, and the check handlers are attached only when a check box is shown. A child
        /// of a parent with a check box starts with the parent's check state, so the children of a
        /// checked folder come in checked.
        /// </summary>
        private void SetUpSourceItem(ExtendedTreeViewItem<IDirectoryInfo> parent, ExtendedTreeViewItem<IDirectoryInfo> item)
        {
            if (!item.ShowCheckBox && !IsDriveRoot(item.Entity.FullName))
            {
                item.ShowCheckBox = true;
            }

            if (item.ShowCheckBox)
            {
                item.CheckBox.Checked += OnSourceItemChecked;
                item.CheckBox.Unchecked += OnSourceItemUnchecked;
            }

            item.Collapsed += (sender, args) => OnSourceItemCollapsed(args.OriginalSource as ExtendedTreeViewItem<IDirectoryInfo>);

            if (parent != null && parent.ShowCheckBox)
            {
                item.IsChecked = parent.IsChecked;
            }
        }

        /// <summary>
        /// VolumeSeparatorChar is one char, so its string length is 1. The test therefore holds
        /// only for a rooted path of at most one character, such as a lone directory separator.
        /// </summary>
        private static bool IsDriveRoot(string path)
        {
            return Path.IsPathRooted(path) && !(path.Length > Path.VolumeSeparatorChar.ToString().Length);
        }

        private ImageSource GetSourceItemIcon(ExtendedTreeViewItem<IDirectoryInfo> item)
        {
            // Entries that pass IsDriveRoot get the disk icon, and all others get the folder icon.
            if (!IsDriveRoot(item.Entity.FullName))
            {
                return m_FolderIcon;
            }

            return m_DiskIcon;
        }

        private ExtendedTreeViewItem<IDirectoryInfo> CreateSourceItem(IDirectoryInfo directory, bool expandable = true)
        {
            // Gives the item the subdirectory loader, the setup callback and the icon selector,
            // which is passed for both icon arguments.
            return new ExtendedTreeViewItem<IDirectoryInfo>(directory, GetSourceSubdirectories, SetUpSourceItem, GetSourceItemIcon, GetSourceItemIcon, LR.Loading, expandable);
        }

        /// <summary>
        /// Recreates source items depth first from a snapshot. An item goes into SourceItems when
        /// items is null and into the given parent's Items otherwise. An item saved as expanded is
        /// created with expandable false, and its children come from the saved Items.
        /// </summary>
        private void RestoreSourceItems(ItemCollection items, IEnumerable<TreeViewItemEntity<IDirectoryInfo, DirectoryInfoEntity>> savedItems)
        {
            foreach (TreeViewItemEntity<IDirectoryInfo, DirectoryInfoEntity> treeViewItemEntity in savedItems)
            {
                // Only the path was saved, so a new SourceDirectoryInfo is built from it.
                ExtendedTreeViewItem<IDirectoryInfo> c = CreateSourceItem(new SourceDirectoryInfo(treeViewItemEntity.Entity.Path), !treeViewItemEntity.IsExpanded);
                c.ShowCheckBox = !IsDriveRoot(treeViewItemEntity.Entity.Path);
                c.IsChecked = treeViewItemEntity.IsChecked;
                c.IsExpanded = treeViewItemEntity.IsExpanded;
                // A null parent keeps the restored IsChecked, since SetUpSourceItem copies state
                // only from a non-null parent. The check box handlers are still attached.
                SetUpSourceItem(null, c);

                if (items != null)
                {
                    items.Add(c);
                }
                else
                {
                    SourceItems.Add(c);
                }

                if (treeViewItemEntity.Items != null && treeViewItemEntity.Items.Any())
                {
                    RestoreSourceItems(c.Items, treeViewItemEntity.Items);
                }
            }
        }

        /// <summary>
        /// Does nothing when the tree already has items, unless reload is set. Each drive root is
        /// added in its own try block, so a failure on one is logged and the rest still load. Each
        /// Add raises OnSourceItemsChanged.
        /// </summary>
        public void LoadDirectoryTreeView(bool reload)
        {
            if (SourceItems.Any() && !reload)
            {
                return;
            }

            SourceItems.Clear();

            foreach (IDirectoryInfo i in m_DiskService.GetDriveRootDirectories())
            {
                try
                {
                    SourceItems.Add(CreateSourceItem(i));
                }
                catch (Exception e)
                {
                    s_Log.Error("LoadDirectoryTreeView(bool reload)", e);
                }
            }
        }

        /// <summary>
        /// The token cancels after 59 seconds. Any exception from the call, or from casting the
        /// entries, is logged and turned into a null result instead of propagating.
        /// </summary>
        private async Task<FolderEntry[]> GetDestinationSubfoldersAsync(ExtendedTreeViewItem<FolderEntry> item)
        {
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(59)))
                {
                    EnumerationResponse a = await m_TalnotixService.EnumerateFileSystemEntriesAsync(new EnumerateFileSystemEntriesRequest() {FolderId = item.Entity.Id, Type = FileSystemEnumerationType.FolderOnly}, cts.Token);

                    // Only folders are listed, so every entry is a FolderEntry. The ordinal sort
                    // keeps the order stable and independent of culture.
                    return a.Entries.Cast<FolderEntry>().OrderBy(i => i.Name, StringComparer.Ordinal).ToArray();
                }
            }
            catch (Exception e)
            {
                s_Log.Error("FillTalnotixTreeView(TreeViewItem i)->" + item.Entity.Id + ")", e);
                return null;
            }
        }

        /// <summary>
        /// Maps folder types to four icons. Inbox and home directory get the personal icon, public
        /// root and room get the project icon, four shared kinds get the shared icon, and any other
        /// type gets the plain folder icon.
        /// </summary>
        private ImageSource GetDestinationItemIcon(ExtendedTreeViewItem<FolderEntry> item)
        {
            switch (item.Entity.Type)
            {
                case FolderType.Inbox:
                case FolderType.UserHomeDirectory:
                    return m_PersonalFolderIcon;

                case FolderType.PublicDomainRoot:
                case FolderType.Room:
                    return m_ProjectFolderIcon;

                case FolderType.DomainSysVol:
                case FolderType.UserToUserCollaborationRoot:
                case FolderType.PrivateDomainRoot:
                case FolderType.RoomsRoot:
                    return m_SharedFolderIcon;

                default:
                    return m_FolderIcon;
            }
        }

        private ExtendedTreeViewItem<FolderEntry> CreateDestinationItem(FolderEntry folder, bool expandable = true)
        {
            // The setup callback is empty, so unlike source items no check handlers or collapse
            // handlers are attached.
            return new ExtendedTreeViewItem<FolderEntry>(folder, GetDestinationSubfoldersAsync, (p, i) => { }, GetDestinationItemIcon, GetDestinationItemIcon, LR.Loading, expandable);
        }

        /// <summary>
        /// Rebuilds the destination tree the same way as RestoreSourceItems, but stores the saved
        /// FolderEntry as it is and restores selection. No bubbling guard is used here because
        /// destination items have no check handlers.
        /// </summary>
        private void RestoreDestinationItems(ItemCollection items, IEnumerable<TreeViewItemEntity<FolderEntry, FolderEntry>> savedItems)
        {
            foreach (TreeViewItemEntity<FolderEntry, FolderEntry> treeViewItemEntity in savedItems)
            {
                ExtendedTreeViewItem<FolderEntry> c = CreateDestinationItem(treeViewItemEntity.Entity, !treeViewItemEntity.IsExpanded);

                c.IsExpanded = treeViewItemEntity.IsExpanded;
                c.IsSelected = treeViewItemEntity.IsSelected;

                if (items != null)
                {
                    items.Add(c);
                }
                else
                {
                    DestinationItems.Add(c);
                }

                if (treeViewItemEntity.Items != null && treeViewItemEntity.Items.Any())
                {
                    RestoreDestinationItems(c.Items, treeViewItemEntity.Items);
                }
            }
        }

        /// <summary>
        /// The tree starts from one synthetic entry carrying the root folder id, and its subfolders
        /// load through GetDestinationSubfoldersAsync. A failure is logged and leaves the tree
        /// empty.
        /// </summary>
        public void LoadTalnotixTreeView(bool reload)
        {
            if (DestinationItems.Any() && !reload)
            {
                return;
            }

            DestinationItems.Clear();

            try
            {
                FolderEntry a = new FolderEntry() {Attributes = FileAttributes.Directory, Name = LR.Talnotix, Id = Constants.RootFolderId};
                DestinationItems.Add(CreateDestinationItem(a));
            }
            catch (Exception e)
            {
                s_Log.Error("LoadTalnotixTreeView(bool reload)", e);
            }
        }

        /// <summary>
        /// Any add, remove or clear of root source items refreshes the derived selection properties
        /// without spreading state.
        /// </summary>
        private void OnSourceItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BubbleCheckState<IDirectoryInfo>(null);
        }

        private void OnSourceItemChecked(object sender, RoutedEventArgs e)
        {
            // The sender is the check box, so the owning tree item is looked up from it before
            // state is spread.
            BubbleCheckState(((DependencyObject)sender).GetParentControl<ExtendedTreeViewItem<IDirectoryInfo>>());
        }

        private void OnSourceItemUnchecked(object sender, RoutedEventArgs e)
        {
            BubbleCheckState(((DependencyObject)sender).GetParentControl<ExtendedTreeViewItem<IDirectoryInfo>>());
        }

        /// <summary>
        /// Snapshot of one tree node and its saved children. TSource is the live entity type, and
        /// TEntity is the stored form the converter produces.
        /// </summary>
        public class TreeViewItemEntity<TSource, TEntity>
        {
            public bool IsExpanded { get; set; }

            public bool IsChecked { get; set; }

            public bool IsSelected { get; set; }

            public TEntity Entity { get; set; }

            public TreeViewItemEntity<TSource, TEntity>[] Items { get; set; }

            /// <summary>
            /// Flattens this node and all descendants and writes each as the entity's text, a
            /// newline and its check state. The lines are sorted, joined with newlines and hashed
            /// with Md5. Sorting makes the hash independent of tree order. A checked node whose
            /// Path is C:\Data contributes C:\Data, a newline and True.
            /// </summary>
            public string StateHash
            {
                get
                {
                    return string.Join(Environment.NewLine, this.FlattenBfs(i => i.Items ?? Enumerable.Empty<TreeViewItemEntity<TSource, TEntity>>()).Select(i => i.Entity + Environment.NewLine + i.IsChecked).OrderBy(i => i)).Md5();
                }
            }

            public TreeViewItemEntity()
            {
            }

            public TreeViewItemEntity(ExtendedTreeViewItem<TSource> treeViewItem, Func<TSource, TEntity> converterFunc)
            {
                // The converter is applied at every level as the live item is read recursively.
                IsExpanded = treeViewItem.IsLoaded;
                IsChecked = treeViewItem.IsChecked;
                IsSelected = treeViewItem.IsSelected;
                Entity = converterFunc(treeViewItem.Entity);

                if (treeViewItem.HasItems)
                {
                    // Only children that are tree items are saved. Anything else in Items is
                    // skipped by GetTreeViewItems.
                    this.Items = GetTreeViewItems<TSource>(treeViewItem.Items).Select(i => new TreeViewItemEntity<TSource, TEntity>(i, converterFunc)).ToArray();
                }
            }
        }

        /// <summary>
        /// Saved form of a source directory, holding only its path. ToString returns that path,
        /// which is the text StateHash uses for each source line.
        /// </summary>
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

        /// <summary>
        /// Top-level snapshot that Serialize writes as JSON and Deserialize reads back.
        /// </summary>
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
                    // Joins the two tree hashes, both flags and the destination path, one per
                    // line. The tree parts are Md5 results, and the rest is plain text.
                    return SourceItems.StateHash + Environment.NewLine + DestinationItems.StateHash + Environment.NewLine + UseMigrationMetadataFiles.ToString() + Environment.NewLine + OverwriteExistingFiles.ToString() + Environment.NewLine + SelectedDestinationPath;
                }
            }

            public ViewModelEntity()
            {
            }

            /// <summary>
            /// Each tree is wrapped in a container node whose Entity stays at its default, and only
            /// its Items hold the roots. Source entities are reduced to their FullName, while
            /// destination entries are kept as they are.
            /// </summary>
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
