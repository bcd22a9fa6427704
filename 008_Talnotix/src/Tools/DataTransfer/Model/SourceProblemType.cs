/*
 * Names the problems that the validator can report for a source file or folder, stored in one
 * byte.
 */
namespace Talnotix.Tools.DataTransfer.Model
{
    public enum SourceProblemType : byte
    {
        HierarchyIsTooDeep,
        PathIsTooLong,
        LocalPathIsTooLong,
        TooManyFolders,
        TooManyFiles,
        FileIsTooLarge,
        AccessDenied,
        InvalidFileName
    }
}
