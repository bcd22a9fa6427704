/*
 * Lets a batch of changes run with collection-change events muted, then raises a single Reset
 * event so that bound views refresh once rather than once per item.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Talnotix.Tools.DataTransfer.Utilities
{
    public class FastObservableCollection<T> : ObservableCollection<T>
    {
        private bool _SupportChanges;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_SupportChanges)
            {
                base.OnCollectionChanged(e);
            }
        }

        public void DoWithoutNotifications(Action<ObservableCollection<T>> collectionChangeAction)
        {
            // While this flag is true, OnCollectionChanged drops every event. The finally block
            // clears it even if the action throws, but in that case no Reset is raised.
            _SupportChanges = true;

            try
            {
                collectionChangeAction(this);
            }
            finally
            {
                _SupportChanges = false;
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
