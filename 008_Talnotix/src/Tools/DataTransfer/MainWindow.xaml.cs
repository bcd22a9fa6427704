/*
 * Code-behind for the main window. It resolves its services from the application container, builds
 * the main view model and fills the source and destination trees. On load it opens a project
 * inside a processing dialog. On closing it stops any running scan or transfer, waits for both to
 * cancel and saves the project. The remaining handlers pass password box text, tree selection and
 * reload requests to the view model.
 */
using System;
using System.Linq;
using Talnotix.Common.Windows;

namespace Talnotix.Tools.DataTransfer
{
	public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
	{
		public MainWindow()
		{
			_dialogService = App.Container.GetInstance<Contracts.IDialogService>();
			_talnotixService = App.Container.GetInstance<Contracts.ITalnotixService>();
			_diskService = App.Container.GetInstance<Contracts.IDiskService>();
			_projectService = App.Container.GetInstance<Contracts.IProjectService>();
			// The services are resolved before InitializeComponent, because the view model created
			// below needs them.
			InitializeComponent();
			Icon = Properties.LR.TalnotixIcon.ToImageSource();
			_projectFilePath = System.IO.Path.Combine(Common.Windows.ProcessHelper.CurrentProcessMainModuleDirectoryPath.Value, Pools.DescriptorConfiguration.SelectConsumer(1434));
			// A configuration value is read with 5000000 as its fallback and passed to the view
			// model.
			_viewModel = new ViewModel.MainViewModel(this, _dialogService, _diskService, _talnotixService, Common.Windows.ConfigurationHelper.ReadOrDefault(Pools.DescriptorConfiguration.SelectConsumer(1452), 5000000));
			DataContext = _viewModel;
			_viewModel.SourceDestination.LoadDirectoryTreeView(false);
			_viewModel.SourceDestination.LoadTalnotixTreeView(false);
		}

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			var projectFilePath = _projectFilePath;
			// Skip(1) drops the executable path. The first real argument replaces the default
			// project path only if it names an existing directory.
			var argument = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault();

			if (!string.IsNullOrWhiteSpace(argument) && System.IO.Directory.Exists(argument))
			{
				projectFilePath = argument;
			}

			_dialogService.ShowProcessingDialog(Properties.LR.LoadingState, () => { _projectService.Load(projectFilePath, _viewModel); });
			// The password boxes are filled after the project loads, so they show the passwords it
			// restored. Password is not a dependency property, so it is copied by hand here and in
			// the PasswordChanged handlers.
			passwordTextBox.Password = _viewModel.Login.Password;
			proxyPasswordTextBox.Password = _viewModel.Login.ProxyPassword;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is not cancelled. Saving runs inside the processing dialog, and the log is
			// flushed last so the closing messages are written out.
			_dialogService.ShowProcessingDialog(Properties.LR.SavingState, SaveProject);
			Log.Info(Pools.DescriptorConfiguration.SelectConsumer(1514));
			Log.Info(Pools.DescriptorConfiguration.SelectConsumer(1602));
			Common.Log.Logger.Flush();
		}

		private static readonly Common.Log.ILog Log;

		private readonly Contracts.IDialogService _dialogService;

		private readonly Contracts.ITalnotixService _talnotixService;

		private readonly Contracts.IDiskService _diskService;

		private readonly Contracts.IProjectService _projectService;

		private readonly ViewModel.MainViewModel _viewModel;

		private readonly string _projectFilePath;
		private void DestinationTreeView_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
		{
			var item = e.NewValue as Controls.ExtendedTreeViewItem<Core.Contracts.Model.Io.FolderEntry>;
			// A selection that is not a folder-entry node, such as a loading placeholder, sets the
			// destination path to null.
			_viewModel.SourceDestination.SelectedDestinationPath = item?.Entity?.Path;
		}

		private void ReloadSourceMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			_viewModel.SourceDestination.LoadDirectoryTreeView(true);
		}

		private void ReloadDestinationMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			_viewModel.SourceDestination.LoadTalnotixTreeView(true);
			// Expanding the first root node after the reload starts its lazy child loading.
			if (destinationTreeView.Items.Count > 0)
			{
				(destinationTreeView.Items[0] as System.Windows.Controls.TreeViewItem).IsExpanded = true;
			}
		}

		private void ProxyPasswordTextBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			_viewModel.Login.ProxyPassword = proxyPasswordTextBox.Password;
		}

		private void PasswordTextBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			_viewModel.Login.Password = passwordTextBox.Password;
		}

		private void LogoutButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Clearing the box raises PasswordChanged, which clears the view model password before
			// the tree reloads.
			passwordTextBox.Password = string.Empty;
			_viewModel.SourceDestination.LoadTalnotixTreeView(true);
		}

		private void LoginIdTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			// The destination tree reloads on every change to the login id text.
			_viewModel.SourceDestination.LoadTalnotixTreeView(true);
		}

		private void ProblemLabel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (_viewModel.Scan.ProblemCount > 0)
			{
				_dialogService.ShowSourceProblemDialog(this, _viewModel.Scan.Problems);
			}
		}

		static MainWindow() => Log = Common.Log.Logger.Get();

		/// <summary>
		/// The stop commands are run through the UI thread, then both cancellations are awaited
		/// before the save, so the saved state does not include work that is still running. The
		/// save always goes to the default project path, even when loading used a command-line
		/// directory.
		/// </summary>
		private void SaveProject()
		{
			App.RunInUIThread(StopRunningOperations);
			_viewModel.Scan.WaitForCancellation();
			_viewModel.DataTransfer.WaitForCancellation();
			_projectService.Save(_projectFilePath, _viewModel);
		}

		private void StopRunningOperations()
		{
			if (_viewModel.DataTransfer.IsTransferring)
			{
				Log.Info(Pools.DescriptorConfiguration.SelectConsumer(1734));
				_viewModel.DataTransfer.StopDataTransferCommand.Execute(null);
			}

			if (_viewModel.Scan.IsScanning)
			{
				Log.Info(Pools.DescriptorConfiguration.SelectConsumer(1842));
				_viewModel.Scan.StopScanCommand.Execute(null);
			}
		}
	}
}
