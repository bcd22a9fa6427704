/*
 * Holds the collection of problem rows that a problem view binds to, storing the collection
 * reference as it is passed in.
 */
using Talnotix.Common.Utilities;
using System.Collections.ObjectModel;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Contracts;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public class ProblemViewModel : Bindable
    {
        private ObservableCollection<ProblemItemViewModel> _problemItems;

        #region Public Properties
        public ObservableCollection<ProblemItemViewModel> ProblemItems
        {
            get => _problemItems;
            set
            {
                // Replacing the collection raises no notification here, while additions and
                // removals reach bindings through ObservableCollection's own events.
                _problemItems = value;
            }
        }
        #endregion Public Properties

        /// <summary>
        /// Main Constructor
        /// </summary>
        public ProblemViewModel()
        {
            
        }

        /// <summary>
        /// Constructor for Problem View Model
        /// </summary>
        /// <param name="problemItems"></param>
        public ProblemViewModel(ObservableCollection<ProblemItemViewModel> problemItems)
        {
            // The caller's collection itself is stored, so rows the caller adds or removes later
            // show up here too.
            ProblemItems = problemItems;
        }
    }
}
