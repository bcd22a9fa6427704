/*
 * Names the four tabs that the step controller moves between.
 */
namespace Talnotix.Tools.DataTransfer.Model
{
    public enum TabType
    {
        Login,
        SourceDestination,
        Scan,
        DataTransfer
    }
}
