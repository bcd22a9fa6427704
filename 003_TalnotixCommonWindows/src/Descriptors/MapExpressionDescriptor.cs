using System;
using System.Runtime.InteropServices;
using System.Text;
using Talnotix.Common.Windows;

namespace Talnotix.Descriptors
{
    /// <summary>
    /// The Win32 declarations of ProcessHelper and ShellHelper (Windows only).
    /// </summary>
    public static class MapExpressionDescriptor
    {
        /// <summary>
        /// The value OpenProcess answers on failure.
        /// </summary>
        public static readonly IntPtr utilsCode = IntPtr.Zero;

        /// <summary>
        /// Used as the access mask of OpenProcess: 0x1000 is PROCESS_QUERY_LIMITED_INFORMATION.
        /// </summary>
        public enum AllocationType : uint
        {
            Commit = 0x1000
        }

        /// <summary>
        /// SHChangeNotify events.
        /// </summary>
        public enum DescriptorExpressionDescriptor : uint
        {
            SHCNE_UPDATEITEM = 0x00002000,
            SHCNE_FREESPACE = 0x00040000
        }

        /// <summary>
        /// SHChangeNotify flags.
        /// </summary>
        [Flags]
        public enum UserDefinedConversionResultKind : uint
        {
            SHCNF_PATHW = 0x0005,
            SHCNF_FLUSHNOWAIT = 0x3000
        }

        /// <summary>
        /// TOKEN_USER (SID_AND_ATTRIBUTES).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MerchantParamDispatcher
        {
            public IntPtr itemRequest;
            public uint attributes;
        }

        /// <summary>
        /// The head of TOKEN_STATISTICS: the token id, then the logon session's authentication id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SpecificationParamDispatcher
        {
            public ulong tokenId;
            public ulong m_MethodRequest;
        }

        /// <summary>
        /// RM_UNIQUE_PROCESS.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct UniqueProcessDispatcher
        {
            public int _IdentifierRequest;
            public System.Runtime.InteropServices.ComTypes.FILETIME processStartTime;
        }

        /// <summary>
        /// RM_PROCESS_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ExpressionParamDispatcher
        {
            public UniqueProcessDispatcher m_PredicateRequest;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_AlgoRequest;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string valRequest;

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
        public struct UtilsSpecificationStatus
        {
            public int stubRequest;
            public int m_FactoryRequest;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string _ProductRequest;

            public IntPtr userSid;
        }

        [DllImport("kernel32.dll", EntryPoint = "ProcessIdToSessionId", SetLastError = true)]
        public static extern bool RateFacade(uint processId, out uint sessionId);

        [DllImport("advapi32.dll", EntryPoint = "GetTokenInformation", SetLastError = true)]
        public static extern bool SetFacade(IntPtr tokenHandle, RegistrySecurityInformation informationClass, IntPtr information, uint informationLength, out uint returnLength);

        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true)]
        public static extern IntPtr VisitFacade(AllocationType desiredAccess, bool inheritHandle, int processId);

        [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true)]
        public static extern bool CalcFacade(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        public static extern bool RemoveFacade(IntPtr handle);

        [DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSidW", SetLastError = true)]
        public static extern bool AddFacade(IntPtr sid, out IntPtr stringSid);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        public static extern IntPtr WriteFacade(IntPtr memory);

        [DllImport("kernel32.dll", EntryPoint = "QueryFullProcessImageNameW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CompareFacade(IntPtr processHandle, int flags, StringBuilder exeName, ref int size);

        [DllImport("psapi.dll", EntryPoint = "EnumProcesses", SetLastError = true)]
        public static extern bool RestartFacade([Out] int[] processIds, int size, out int bytesReturned);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmStartSession", CharSet = CharSet.Unicode)]
        public static extern int RegisterFacade(out uint sessionHandle, int sessionFlags, string sessionKey);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmRegisterResources", CharSet = CharSet.Unicode)]
        public static extern int OrderFacade(uint sessionHandle, uint fileCount, string[] fileNames, uint applicationCount,
            UniqueProcessDispatcher[] applications, uint serviceCount, string[] serviceNames);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmGetList")]
        public static extern int InstantiateFacade(uint sessionHandle, out uint processInfoNeeded, ref uint processInfo,
            [In, Out] ExpressionParamDispatcher[] affectedApplications, out uint rebootReasons);

        [DllImport("rstrtmgr.dll", EntryPoint = "RmEndSession")]
        public static extern int PrepareFacade(uint sessionHandle);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateProcessesW", SetLastError = true)]
        public static extern bool ForgotFacade(IntPtr server, int reserved, int version, ref IntPtr processInfo, ref int count);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
        public static extern void DeleteFacade(IntPtr memory);

        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
        public static extern void ListFacade(DescriptorExpressionDescriptor eventId, UserDefinedConversionResultKind flags, IntPtr item1, IntPtr item2);
    }
}
