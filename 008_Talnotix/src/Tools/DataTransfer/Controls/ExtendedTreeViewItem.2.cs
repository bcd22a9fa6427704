using System;
using System.Linq;

namespace Talnotix.Tools.DataTransfer.Controls
{
    public static class ExtendedTreeViewItem
    {
        public static void BubbleTreeViewItemCheckBoxUp<T>(this ExtendedTreeViewItem<T> item)
        {
            // When checking an item, check it and its ancestors up to the topmost checked ancestor
            if (item.IsChecked)
            {
                var parent = item.Parent as ExtendedTreeViewItem<T>;
                ExtendedTreeViewItem<T> last = null;

                // Stop as soon as we reach a top-level item or an item without a checkbox
                while (parent != null && parent.ShowCheckBox)
                {
                    // Only gather checked checkbox items
                    if (parent.IsChecked)
                    {
                        // This is overwritten on every checked ancestor, so after the loop it
                        // holds the topmost checked one below the first item without a checkbox.
                        last = parent;
                    }

                    parent = parent.Parent as ExtendedTreeViewItem<T>;
                }

                // When no ancestor is checked, last stays null and nothing else is checked.
                // Otherwise this checks the item and each ancestor below last, leaving last itself
                // as it was.
                while (item != null && item.ShowCheckBox && last != null && item != last)
                {
                    item.IsChecked = true;
                    item = item.Parent as ExtendedTreeViewItem<T>;
                }
            }

            // If removing a checkmark on an item will result in all of its siblings also being disabled
            // automatically remove checkmarks from higher-level ancestors as well
            else
            {
                // Unlike the checking branch, this walk does not stop at items without a checkbox.
                // It climbs to the root, skipping such parents.
                while (item != null)
                {
                    var parent = item.Parent as ExtendedTreeViewItem<T>;

                    if (parent?.ShowCheckBox == true)
                    {
                        // Cast throws if any child is not an ExtendedTreeViewItem<T>.
                        if (parent.Items.Cast<ExtendedTreeViewItem<T>>().All(i => !i.IsChecked))
                        {
                            parent.IsChecked = false;
                        }
                    }

                    item = parent;
                }
            }
        }

        /// <summary>
        /// Applies or removes the current checked state to all descendants
        /// </summary>
        /// <param name="item">The parent item</param>
        public static void BubbleTreeViewItemCheckBoxDown<T>(this ExtendedTreeViewItem<T> item)
        {
            item.BubbleTreeViewItemCheckBoxDown(item.IsChecked);
        }

        public static void BubbleTreeViewItemCheckBoxDown<T>(this ExtendedTreeViewItem<T> item, bool isChecked)
        {
            if (item == null || item.ShowCheckBox == false)
            {
                return;
            }

            // A child that is not an ExtendedTreeViewItem<T> becomes null and is skipped by the
            // null check.
            foreach (var child in item.Items)
            {
                (child as ExtendedTreeViewItem<T>).BubbleTreeViewItemCheckBoxDown(isChecked);
            }

            // Descendants are set before the item itself.
            item.IsChecked = isChecked;
        }

        /// <summary>
        /// True when the item and all its loaded descendants give the same value, which must also equal the given state
        /// unless that is null.
        /// </summary>
        public static bool CheckTreeViewItemsHaveSameState<T, TState>(this ExtendedTreeViewItem<T> item, TState state, Func<ExtendedTreeViewItem<T>, TState> selector)
        {
            var first = selector(item);
            if (state != null && !Equals(first, state))
                return false;
            return item.Items.OfType<ExtendedTreeViewItem<T>>().All(i => i.CheckTreeViewItemsHaveSameState(first, selector));
        }
    }
}
