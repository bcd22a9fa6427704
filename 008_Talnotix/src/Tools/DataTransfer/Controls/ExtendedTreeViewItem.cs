/*
 * A WPF tree node that loads its children only when it is first expanded, and shows a placeholder
 * child until then. A node shows a header made of an optional check box, an icon and a text.
 * Callers supply delegates: one fetches the child entities, one sets up each new child, and two
 * pick the icon for the collapsed and expanded states. On expansion the node awaits the fetch
 * delegate, swaps the placeholder for real children and passes on its own delegates, so every
 * level of the tree loads the same way. ResetItems puts the placeholder back, so the next
 * expansion fetches again.
 */
using System.Collections.Generic;

namespace Talnotix.Tools.DataTransfer.Controls
{
	public class ExtendedTreeViewItem<T> : System.Windows.Controls.TreeViewItem
	{
		public ExtendedTreeViewItem()
		{
			HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			_headerPanel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
			_iconImage = new System.Windows.Controls.Image();
			_border = new System.Windows.Controls.Border { BorderThickness = new System.Windows.Thickness(2.0) };
			_textBlock = new System.Windows.Controls.TextBlock { Padding = new System.Windows.Thickness(6.0, 0.0, 0.0, 0.0), Text = string.Empty };
		}

		/// <summary>
		/// Every delegate and the caption must be non-null. The loading icon may be null.
		/// </summary>
		private ExtendedTreeViewItem(T entity, System.Func<ExtendedTreeViewItem<T>, System.Threading.Tasks.Task<T[]>> expandItemFactoryAsync, System.Action<ExtendedTreeViewItem<T>, ExtendedTreeViewItem<T>> expandedItemSetupAction, System.Func<ExtendedTreeViewItem<T>, System.Windows.Media.ImageSource> collapsedIconFactory, System.Func<ExtendedTreeViewItem<T>, System.Windows.Media.ImageSource> expandedIconFactory, System.Windows.Media.ImageSource loadingIcon, string loadingCaption, bool expandable) : this()
		{
			_expandItemFactoryAsync = expandItemFactoryAsync ?? throw new System.ArgumentNullException(Pools.DescriptorConfiguration.SelectConsumer(1932));
			_expandedItemSetupAction = expandedItemSetupAction ?? throw new System.ArgumentNullException(Pools.DescriptorConfiguration.SelectConsumer(1980));
			_collapsedIconFactory = collapsedIconFactory ?? throw new System.ArgumentNullException(Pools.DescriptorConfiguration.SelectConsumer(2030));
			_expandedIconFactory = expandedIconFactory ?? throw new System.ArgumentNullException(Pools.DescriptorConfiguration.SelectConsumer(2074));
			_loadingIcon = loadingIcon;
			_loadingCaption = loadingCaption ?? throw new System.ArgumentNullException(Pools.DescriptorConfiguration.SelectConsumer(2116));
			
			// The entity is compared with default(T), so value types are checked too: with T as
			// int, an entity of 0 throws just as a null reference would.
			var checkedEntity = EqualityComparer<T>.Default.Equals(entity, default) ? throw new System.ArgumentNullException(Pools.DescriptorConfiguration.SelectConsumer(2148)) : entity;
			Entity = checkedEntity;
			IconImage.Source = _collapsedIconFactory(this);
			TextBlock.Text = Text;
			_headerPanel.Children.Add(IconImage);
			_headerPanel.Children.Add(TextBlock);
			Border.Child = _headerPanel;
			Header = Border;
			Expanded += OnExpanded;
			Collapsed += OnCollapsed;
			// Setting IsSelected to false and then to true makes the selection change again even
			// when the clicked item was already selected, so selection handlers run on every
			// click.
			PreviewMouseDown += (s, e) =>
			{
				if (!(s is System.Windows.Controls.TreeViewItem treeViewItem))
				{
					return;
				}
				
				treeViewItem.IsSelected = false;
				treeViewItem.IsSelected = true;
			};
			
			// An expandable node gets the placeholder so the tree shows an expander before any
			// children exist.
			if (expandable)
			{
				AddLoadingItem();
			}
		}

		public ExtendedTreeViewItem(T entity, System.Func<ExtendedTreeViewItem<T>, System.Threading.Tasks.Task<T[]>> expandItemFactoryAsync, System.Action<ExtendedTreeViewItem<T>, ExtendedTreeViewItem<T>> expandedItemSetupAction, System.Func<ExtendedTreeViewItem<T>, System.Windows.Media.ImageSource> collapsedIconFactory, System.Func<ExtendedTreeViewItem<T>, System.Windows.Media.ImageSource> expandedIconFactory, string loadingCaption, bool expandable) : this(entity, expandItemFactoryAsync, expandedItemSetupAction, collapsedIconFactory, expandedIconFactory, null, loadingCaption, expandable)
		{
		}

		/// <summary>
		/// Collapsing first and then putting the placeholder back makes IsLoaded false, so the next
		/// expansion calls the fetch delegate again.
		/// </summary>
		public void ResetItems()
		{
			IsExpanded = false;
			Items.Clear();
			AddLoadingItem();
		}

		private static ExtendedTreeViewItem<T> GetItem(System.Windows.RoutedEventArgs e) => e.Source as ExtendedTreeViewItem<T> ?? throw new System.InvalidOperationException(Pools.DescriptorConfiguration.SelectConsumer(2164));

		/// <summary>
		/// The placeholder is a non-expandable string node whose caption is also its entity. It
		/// uses the loading icon in both states, and its fetch delegate is never called because it
		/// has no children.
		/// </summary>
		private void AddLoadingItem() => Items.Add(_loadingItem = new ExtendedTreeViewItem<string>(_loadingCaption, i => null, (pi, ci) => { }, GetLoadingCollapsedIcon, GetLoadingExpandedIcon, _loadingIcon, _loadingCaption, false));

		private static void OnCollapsed(object sender, System.Windows.RoutedEventArgs e)
		{
			var item = GetItem(e);
			item.IconImage.Source = item._collapsedIconFactory(item);
		}

		/// <summary>
		/// This is a static handler, so it uses the event source rather than this. Expanded is a
		/// routed event, so the source is the node that actually expanded.
		/// </summary>
		private static async void OnExpanded(object sender, System.Windows.RoutedEventArgs e)
		{
			var item = GetItem(e);
			item.IconImage.Source = item._expandedIconFactory(item);

			// Once real children have replaced the placeholder, expanding again only swaps the
			// icon and fetches nothing.
			if (item.IsLoaded)
			{
				return;
			}

			var children = await item._expandItemFactoryAsync(item);
			// The placeholder is cleared only after the await, so it stays visible while loading.
			// A null result leaves the node with no children.
			item.Items.Clear();
			
			if (children != null)
			{
				foreach (var child in children)
				{
					var asyncExpandableTreeViewItem = new ExtendedTreeViewItem<T>(child, item._expandItemFactoryAsync, item._expandedItemSetupAction, item._collapsedIconFactory, item._expandedIconFactory, item._loadingIcon, item._loadingCaption, true);
					// The setup delegate receives the parent and the new child before the child is
					// added to the tree.
					item._expandedItemSetupAction(item, asyncExpandableTreeViewItem);
					item.Items.Add(asyncExpandableTreeViewItem);
				}
			}
		}

		public override string ToString() => Entity?.ToString() ?? Pools.DescriptorConfiguration.SelectConsumer(2222);

		/// <summary>
		/// Walks up the logical parents and yields each ancestor of the same node type, nearest
		/// first. The walk stops at the first parent of another type, such as the TreeView itself.
		/// </summary>
		public IEnumerable<ExtendedTreeViewItem<T>> GetParents()
		{
			var current = this;
			
			while (current.Parent is ExtendedTreeViewItem<T> asyncExpandableTreeViewItem)
			{
				yield return current = asyncExpandableTreeViewItem;
			}
		}

		private System.Windows.Media.ImageSource GetLoadingCollapsedIcon(ExtendedTreeViewItem<string> item) => _loadingIcon;

		private System.Windows.Media.ImageSource GetLoadingExpandedIcon(ExtendedTreeViewItem<string> item) => _loadingIcon;

		public System.Windows.Controls.Border Border => _border;

		public System.Windows.Controls.Image IconImage => _iconImage;

		public System.Windows.Controls.TextBlock TextBlock => _textBlock;

		public System.Windows.Controls.CheckBox CheckBox { get; private set; }

		/// <summary>
		/// Reads false when no check box is shown. Writes are ignored until ShowCheckBox is true.
		/// </summary>
		public bool IsChecked
		{
			get
			{
				return CheckBox?.IsChecked == true;
			}
			set
			{
				if (ShowCheckBox)
				{
					CheckBox.IsChecked = value;
				}
			}
		}

		public bool ShowCheckBox
		{
			get => CheckBox != null;
			// Turning the check box on creates it at most once, placed in front of the icon.
			// Turning it off removes it and discards its checked state.
			set
			{
				if (value && CheckBox == null)
				{
					CheckBox = new System.Windows.Controls.CheckBox { Margin = new System.Windows.Thickness(2.0, 2.0, 3.0, 0.0) };
					_headerPanel.Children.Insert(0, CheckBox);
				}
				else if (!value)
				{
					_headerPanel.Children.Remove(CheckBox);
					CheckBox = null;
				}
			}
		}

		/// <summary>
		/// The node counts as loaded unless its only child is the current placeholder. An empty
		/// node therefore counts as loaded.
		/// </summary>
		public bool IsLoaded => Items.Count != 1 || !Equals(Items[0], _loadingItem);

		public T Entity { set; get; }

		public string Text => Entity?.ToString();

		private readonly System.Func<ExtendedTreeViewItem<T>, System.Threading.Tasks.Task<T[]>> _expandItemFactoryAsync;

		private readonly System.Action<ExtendedTreeViewItem<T>, ExtendedTreeViewItem<T>> _expandedItemSetupAction;

		private readonly System.Func<ExtendedTreeViewItem<T>, System.Windows.Media.ImageSource> _collapsedIconFactory;

		private readonly System.Func<ExtendedTreeViewItem<T>, System.Windows.Media.ImageSource> _expandedIconFactory;

		private readonly System.Windows.Media.ImageSource _loadingIcon;

		private readonly string _loadingCaption;

		private readonly System.Windows.Controls.StackPanel _headerPanel;

		private readonly System.Windows.Controls.Border _border;

		private readonly System.Windows.Controls.Image _iconImage;

		private readonly System.Windows.Controls.TextBlock _textBlock;

		private ExtendedTreeViewItem<string> _loadingItem;
	}
}
