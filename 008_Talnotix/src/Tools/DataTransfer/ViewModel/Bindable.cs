using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    /// <summary>
    /// Base of the view models: properties kept by name, with change notification.
    /// </summary>
    public abstract class Bindable : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>([CallerMemberName] string name = null)
        {
            lock (m_Values)
                return m_Values.TryGetValue(name, out var value) ? (T)value : default(T);
        }

        /// <summary>
        /// Stores the value and, when it changed, raises PropertyChanged.
        /// </summary>
        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (m_Values)
            {
                if (m_Values.TryGetValue(name, out var old) && Equals(old, value))
                    return;
                m_Values[name] = value;
            }
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
