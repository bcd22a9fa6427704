/*
 * Tells the Windows shell that a path has changed, either as an updated item or as a change in a
 * drive's free space, so that shell views can refresh. Both public methods go through
 * NotifyPathChange, which copies the path into unmanaged UTF-16 memory, passes it to
 * SHChangeNotify with the wide-path and flush-no-wait flags, and frees the memory in finally.
 */
namespace Talnotix.Common.Windows
{
    using System;
    using System.Runtime.InteropServices;
    using static Talnotix.Common.Windows.NativeMethods;

    public static class ShellHelper
    {
        public static void ShChangeNotifyUpdateItem(string path)
        {
            NotifyPathChange(path, ShellChangeNotifyEventId.SHCNE_UPDATEITEM);
        }

        public static void ShChangeNotifyUpdateFreeSpace(string rootPath)
        {
            NotifyPathChange(rootPath, ShellChangeNotifyEventId.SHCNE_FREESPACE);
        }

        private static void NotifyPathChange(string path, ShellChangeNotifyEventId eventId)
        {
            var pathPtr = Marshal.StringToHGlobalUni(path);
            try
            {
                SHChangeNotify(eventId, ShellChangeNotifyFlags.SHCNF_PATHW | ShellChangeNotifyFlags.SHCNF_FLUSHNOWAIT, pathPtr, IntPtr.Zero);
            }
            finally
            {
                Marshal.FreeHGlobal(pathPtr);
            }
        }
    }
}
