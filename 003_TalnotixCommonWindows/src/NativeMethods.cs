using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Talnotix.Common.Windows
{
    /// <summary>
    /// The Win32 declarations of ProcessHelper and ShellHelper (Windows only).
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The value OpenProcess answers on failure.
        /// </summary>
        public static readonly IntPtr NullHandle = IntPtr.Zero;

        /// <summary>
        /// Used as the access mask of OpenProcess: 0x1000 is PROCESS_QUERY_LIMITED_INFORMATION.
        /// </summary>
        public enum ProcessAccessRights : uint
        {
            QueryLimitedInformation = 0x1000
        }

        /// <summary>
        /// SHChangeNotify events.
        /// </summary>
        public enum ShellChangeNotifyEventId : uint
        {
            SHCNE_UPDATEITEM = 0x00002000,
            SHCNE_FREESPACE = 0x00040000
        }

        /// <summary>
        /// SHChangeNotify flags.
        /// </summary>
        [Flags]
        public enum ShellChangeNotifyFlags : uint
        {
            SHCNF_PATHW = 0x0005,
            SHCNF_FLUSHNOWAIT = 0x3000
        }

        /// <summary>
        /// TOKEN_USER (SID_AND_ATTRIBUTES).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TokenUser
        {
            public IntPtr sid;
            public uint attributes;
        }

        /// <summary>
        /// The head of TOKEN_STATISTICS: the token id, then the logon session's authentication id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TokenStatistics
        {
            public ulong tokenId;
            public ulong authenticationId;
        }

        /// <summary>
        /// RM_UNIQUE_PROCESS.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RmUniqueProcess
        {
            public int processId;
            public System.Runtime.InteropServices.ComTypes.FILETIME processStartTime;
        }

        /// <summary>
        /// RM_PROCESS_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct RmProcessInfo
        {
            public RmUniqueProcess process;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string appName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string serviceShortName;

            public int applicationType;
            public uint appStatus;
            public uint tsSessionId;

            [MarshalAs(UnmanagedType.Bool)]
            public bool restartable;
        }

        /// <summary>
        /// WTS_PROCESS_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WtsProcessInfo
        {
            public int sessionId;
            public int processId;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string processName;

            public IntPtr userSid;
        }

        [DllImport("kernel32.dll", EntryPoint = "ProcessIdToSessionId", SetLastError = true)]
        public static extern bool ProcessIdToSessionId(uint processId, out uint sessionId);

        [DllImport("advapi32.dll", EntryPoint = "GetTokenInformation", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass informationClass, IntPtr information, uint informationLength, out uint returnLength);

        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true)]
        public static extern IntPtr OpenProcess(ProcessAccessRights desiredAccess, bool inheritHandle, int processId);

        [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSidW", SetLastError = true)]
        public static extern bool ConvertSidToStringSid(IntPtr sid, out IntPtr stringSid);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        public static extern IntPtr LocalFree(IntPtr memory);

        [DllImport("kernel32.dll", EntryPoint = "QueryFullProcessImageNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool QueryFullProcessImageName(IntPtr processHandle, int flags, StringBuilder exeName, ref int size);

        [DllImport("psapi.dll", EntryPoint = "EnumProcesses", SetLastError = true)]
        public static extern bool EnumProcesses([Out] int[] processIds, int size, out int bytesReturned);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmStartSession", CharSet = CharSet.Unicode)]
        public static extern int RmStartSession(out uint sessionHandle, int sessionFlags, string sessionKey);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmRegisterResources", CharSet = CharSet.Unicode)]
        public static extern int RmRegisterResources(uint sessionHandle, uint fileCount, string[] fileNames, uint applicationCount,
            RmUniqueProcess[] applications, uint serviceCount, string[] serviceNames);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmGetList")]
        public static extern int RmGetList(uint sessionHandle, out uint processInfoNeeded, ref uint processInfo,
            [In, Out] RmProcessInfo[] affectedApplications, out uint rebootReasons);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmEndSession")]
        public static extern int RmEndSession(uint sessionHandle);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateProcessesW", SetLastError = true)]
        public static extern bool WTSEnumerateProcesses(IntPtr server, int reserved, int version, ref IntPtr processInfo, ref int count);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
        public static extern void WTSFreeMemory(IntPtr memory);

        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        public static extern void SHChangeNotify(ShellChangeNotifyEventId eventId, ShellChangeNotifyFlags flags, IntPtr item1, IntPtr item2);
    }
}
