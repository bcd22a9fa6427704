/*
 * Checks source files and folders and returns a nullable SourceProblemType. It also supplies a
 * text description for each problem type.
 */
using Talnotix.Tools.DataTransfer.Model;

namespace Talnotix.Tools.DataTransfer.Contracts
{
    public interface ITalnotixValidator
    {
        SourceProblemType? CheckIfFileHasProblems(IFileInfo file);
        SourceProblemType? CheckIfFolderHasProblems(IDirectoryInfo folder, IFileInfo[] files, IDirectoryInfo[] subFolders);
        string GetProblemDescription(SourceProblemType problemType);
    }
}
