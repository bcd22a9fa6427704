/*
 * Picks one of two unmanaged memory allocators: HGlobal (0) or CoTaskMem (1).
 */
namespace Talnotix.Common.Windows
{
    public enum AllocMethod : int
    {
        HGlobal,
        CoTaskMem
    }
}
