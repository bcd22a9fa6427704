using Talnotix.Common.Windows;
using Talnotix.Tools.DataTransfer.Properties;
using Talnotix.Tools.DataTransfer.ViewModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// Window to display component version problems.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "WPF window code behind")]
    public partial class ProblemWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the ProblemWindow class
        /// </summary>
        public ProblemWindow()
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            InitializeComponent();
            Icon = Talnotix.Tools.DataTransfer.Properties.LR.TalnotixIcon.ToImageSource();
        }

        /// <summary>
        /// Initializes a new instance of the ProblemWindow class
        /// with the provided owner and view model. 
        /// </summary>
        /// <param name="owner">Owner window</param>
        /// <param name="viewModel">View model to determine rendered version mismatch information</param>
        public ProblemWindow(Window owner, ProblemViewModel viewModel) : this()
        {
            // The parameterless constructor runs first, so the broadcaster reset happens twice on
            // this path, and Icon is already set when the data context is assigned.
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            // The view model becomes the data context after InitializeComponent, so bindings in
            // the markup resolve against it once it is set.
            DataContext = viewModel;
            Owner = owner;
        }
    }
}
