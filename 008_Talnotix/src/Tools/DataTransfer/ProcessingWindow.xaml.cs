using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;

using Talnotix.Common.Log;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Properties;
using Talnotix.Common.Windows;
using Microsoft;

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// Window which is displayed when a potentially long running operation is in progress.
    /// </summary>
    public partial class ProcessingWindow
    {
        /// <summary>
        /// AppLogger
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1311:StaticReadonlyFieldsMustBeginWithUpperCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        private static readonly ILog logger;

        private readonly Action processingAction;

        /// <summary>
        /// Initializes a new instance of the ProcessingWindow class.
        /// </summary>
        public ProcessingWindow()
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            InitializeComponent();
            Icon = LR.TalnotixIcon.ToImageSource();
        }

        /// <summary>
        /// Initializes a new instance of the ProcessingWindow class.
        /// </summary>
        /// <param name="message">Message to show on the processing window.</param>
        /// <param name="processingAction">Action to run while the processing window is visible.</param>
        public ProcessingWindow(string message, Action processingAction) : this()
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            this.processingAction = processingAction;
            processingLabel.Content = message;
        }

        /// <summary>
        /// Callback to start the processing action once the window is loaded.
        /// </summary>
        /// <param name="sender">Parameter is not used.</param>
        /// <param name="e">Parameter is not used.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "WPF rule")]
        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The action runs on a thread-pool thread, so the UI thread stays free to draw the
            // busy label while it works.
            await Task.Run(() => RunProcessingAction());
            // The window closes after the action finishes, whether it succeeded or failed, because
            // RunProcessingAction catches every exception and the await never rethrows.
            Close();
        }

        /// <summary>
        /// Initializes static members of the ProcessingWindow class.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1648:InheritDocMustBeUsedWithInheritingClass", Justification = "Reviewed. Suppression is OK here.")]
        static ProcessingWindow()
        {
            Talnotix.Database.ConfigConfiguration.ResetBroadcaster();
            logger = Logger.Get();
        }

        /// <summary>
        /// Runs the processing action and reports any failure.
        /// </summary>
        private void RunProcessingAction()
        {
            try
            {
                // A null action throws here and is then reported like any other failure.
                processingAction();
            }
            catch (Exception generalEx)
            {
                // Because this runs on a background thread, the exception is logged here; if it
                // were not caught, it would surface in the async void handler and could end the
                // process.
                logger.Error(Talnotix.Tools.DataTransfer.Pools.DescriptorConfiguration.SelectConsumer(448), generalEx);
                // This runs off the UI thread, and a message box owned by this window must be shown
                // on the window's thread.
                Dispatcher.Invoke(() => App.Container.GetInstance<IDialogService>().ShowMessageForException(this, generalEx));
            }
        }
    }
}
