using System.IO;
using Talnotix.Common.Extensions;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.ViewModel;

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// Keeps the state of the four wizard steps in the project file. Load and Save run on a pool thread under the
    /// processing window, so the view models are called on the UI thread.
    /// </summary>
    internal class ProjectService : IProjectService
    {
        /// <summary>
        /// The project file: each step's own serialized state.
        /// </summary>
        private class ProjectFile
        {
            public string Login { get; set; }

            public string SourceDestination { get; set; }

            public string Scan { get; set; }

            public string DataTransfer { get; set; }
        }

        /// <summary>
        /// A missing project file loads nothing; a folder loads the project file inside it. Login goes first: setting
        /// its login id reloads the destination tree, which the source and destination step then restores.
        /// </summary>
        public void Load(string projectPath, MainViewModel mainViewModel)
        {
            if (Directory.Exists(projectPath))
                projectPath = Path.Combine(projectPath, Pools.DescriptorConfiguration.SelectConsumer(1434));
            if (!File.Exists(projectPath))
                return;

            var project = File.ReadAllText(projectPath).FromJson<ProjectFile>();
            App.RunInUIThread(() =>
            {
                mainViewModel.Login.Deserialize(project?.Login);
                mainViewModel.SourceDestination.Deserialize(project?.SourceDestination);
                mainViewModel.Scan.Deserialize(project?.Scan);
                mainViewModel.DataTransfer.Deserialize(project?.DataTransfer);
            });
        }

        public void Save(string projectPath, MainViewModel mainViewModel)
        {
            ProjectFile project = null;
            App.RunInUIThread(() => project = new ProjectFile
            {
                Login = mainViewModel.Login.Serialize(),
                SourceDestination = mainViewModel.SourceDestination.Serialize(),
                Scan = mainViewModel.Scan.Serialize(),
                DataTransfer = mainViewModel.DataTransfer.Serialize()
            });
            File.WriteAllText(projectPath, project.ToJson());
        }
    }
}
