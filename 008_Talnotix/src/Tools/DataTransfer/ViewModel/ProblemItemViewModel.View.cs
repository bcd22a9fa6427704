/*
 * Supplies the PropertyChanged event that every setter of the row raises through
 * OnPropertyChanged, so bound views refresh.
 */
using System.ComponentModel;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public partial class ProblemItemViewModel
    {
        #region Public Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Public Events

        #region Public Functions
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is invoked.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Public Functions
    }
}
