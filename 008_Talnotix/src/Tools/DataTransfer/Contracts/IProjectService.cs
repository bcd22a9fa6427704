/*
 * Loads a project from a path into the main view model, or saves the view model's state to a path.
 */
using Talnotix.Tools.DataTransfer.ViewModel;

namespace Talnotix.Tools.DataTransfer.Contracts
{
    public interface IProjectService
    {
        void Load(string projectPath, MainViewModel mainViewModel);
        void Save(string projectPath, MainViewModel mainViewModel);
    }
}
