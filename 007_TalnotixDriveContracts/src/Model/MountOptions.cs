namespace Talnotix.Drive.Contracts.Model
{   
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Talnotix.Drive.Contracts.Exceptions;

    /// <summary>
    /// Options for mounting the drive.
    /// </summary>
    [Serializable]
    public sealed class MountOptions
    {
        /// <summary>
        /// Drive name.
        /// </summary>
        public string DriveName { get; set; }

        /// <summary>
        /// Full path to a new, empty(!) directory that's dedicated for drive cache data.
        /// <para>Be extremely careful with this setting: once the drive is mounted successfully,
        /// the directory will become private internal storage of the drive!</para>
        /// </summary>
        /// <example>C:\ProgramData\Talnotix.Drive\Cache</example>
        public string CacheStorageDirectory { get; set; }
        
        /// <summary>
        /// AES encryption key.
        /// <para>The key is a random case-sensitive string of symbols of length: 8, 12, 16, 24 or 32.</para>
        /// </summary>
        public string CacheStorageKey { get; set; }

        /// <summary>
        /// Free space lower limit that LRU cleaner will use.
        /// <para>Please use floating point representation of the value with m for megabytes and g for gigabytes, e.g. 20m, 0.5g.</para>
        /// </summary>
        /// <example>10m</example>
        public string CacheStorageLowerLimit { get; set; }

        /// <summary>
        /// Free space upper limit that LRU cleaner will use.
        /// <para>Please use floating point representation of the value with m for megabytes and g for gigabytes, e.g. 20m, 0.5g.</para>
        /// </summary>
        /// <example>50m</example>
        public string CacheStorageUpperLimit { get; set; }

        /// <summary>
        /// Local mount.
        /// <para>WARNING: allowing local mount compromises security and should only be used by libraries, not by applications.</para>
        /// </summary>
        public bool LocalMount { get; set; }

        /// <summary>
        /// Allow access from session 0 processes.
        /// <para>This setting is applicable for Windows Server 2008+. Read more about session 0 isolation 
        /// <a href="http://msdn.microsoft.com/en-us/library/windows/desktop/dd925224%28v=vs.85%29.aspx">here</a>.</para>
        /// </summary>
        public bool AllowAccessFromSession0Processes { get; set; }

        /// <summary>
        /// This is the only constructor, so every instance gets a cache directory argument. The
        /// path is stored as given, with no check for null, existence or emptiness. Every other
        /// option keeps its type default: null for nullable values, arrays and strings, and false
        /// for plain bools.
        /// </summary>
        public MountOptions(string cacheStorageDirectory)
        {
            // Session 0 access is the one option switched on at construction. Every other bool
            // starts false. A caller who wants to turn it off must set it to false after
            // constructing the object.
            AllowAccessFromSession0Processes = true;
            CacheStorageDirectory = cacheStorageDirectory;
        }
                                                                                                              
        /// <summary>
        /// Timeout for non-cacheable folders in local cache. Default: 5 minutes.
        /// </summary>
        public TimeSpan? NonCacheableFolderLifetime { get; set; }

        /// <summary>
        /// File name masks for banned processes. The banned process cannot open files.
        /// <para>The filters are processed in the following order:</para>
        /// <para>1) banned process filters (default)</para>
        /// <para>2) non-cacheable process filters</para>
        /// <para>3) read-only edit session process filters </para>
        /// <para>4) read-only directory attribute process filters</para>
        /// <para>5) partial read-only process filters</para>
        /// <para>6) normal processes</para>
        /// </summary>
        /// <example>new[] { @"*\toolhlp.exe" }</example>
        public string[] BannedProcessFileNameMasks { get; set; }

        /// <summary>
        /// File name masks for non-cacheable processes. No files are cached during these processes.
        /// </summary>
        /// <example>new[] { @"*\antivirus-process.exe" }</example>
        public string[] NonCacheableProcessFileNameMasks { get; set; }

        /// <summary>
        /// File name masks for processes that must not be allowed to write to a file when the file is open in a secondary access edit session.
        /// After a secondary access edit session has been opened, all open files that match the filters will be forced to read-only status.
        /// <para>This feature can be used to prevent data corruption when some third party application attempts to write to a file when it's being edited on someone elses computer.</para>
        /// <para>Primary access = write access when the file is not edited or read-only access when the file is edited on this computer.</para> 
        /// <para>Secondary access = read-only access when the file is not edited or on some other computer, write access when the file is edited on this computer. </para>
        /// </summary>
        /// <example>new[] { @"*\word.exe", @"*\winword.exe", @"*\excel.exe", @"*\powerpnt.exe" }</example>
        public string[] FileEditSessionReadingModeProcessFileNameMasks { get; set; }
               
        /// <summary>
        /// File name masks for processes that must not be allowed to write to a directory that has a read only attribute in the drive.
        /// This can be used to prevent tools from creating temp files in a drive directory that has a read-only attribute. 
        /// </summary>
        /// <example>new[] { @"*\icacls.exe" }</example>
        public string[] ReadOnlyAttributeForDirectoriesProcessFileNameMasks { get; set; }

        /// <summary>
        /// Regex pattern for ignored files, e.g. the ".*\.sb-.*|\.~lock\..*" pattern will ignore LibreOffice temporary files. 
        /// <para> If empty, the ignore feature can be used from .NET API but no files are ignored. </para>
        /// </summary>
        /// <example>@".*\.sb-.*|\.~lock\..*"</example>
        public string IgnoreFileNamePattern { get; set; }

        /// <summary>
        /// File names that are never synchronized to the server.
        /// <para>Note that with small LRU cache chunk sizes (e.g. 64k) the cache data files have names like 0000000000000000.00000000000bc667
        /// Thus patterns like @".\*\~\$.*|.*\.tmp|.*\.000000000[0-9a-zA-Z]+" etc. are more relevant. </para>
        /// </summary>
        /// <example>new[] { @".*\.tmp" }</example>
        public TempFileNamePatternInfo[] TempFileNamePatterns { get; set; }

        /// <summary>
        /// Paths for which file open callbacks are ignored while the drive is in sleep mode.
        /// </summary>
        /// <example>new[] { ".*\\.tmp" }</example>
        /// <example>new[] { @"C:\Temp\.*" }</example>
        public string[] SleepModeIgnoreOpenCallbackPaths { get; set; }

		// <summary>
		// Specifies the maximum size of file a user is allowed to create or write to.
		// The operation will fail for bigger files. Null (default) means no limit.
		// </summary>
		public long? MaximumFileSize { get; set; }

        /// <summary>
        /// Maximum number of cached folders.
        /// <para>If the number is zero, all folders are cached after the drive has been mounted.
        /// If the number is large, the number of folders is limited according to the server enumerate operation response time.</para>
        /// </summary>
        public int? MaximumNumberOfCachedFolders { get; set; }

        /// <summary>
        /// Maximum number of folder ETag updates until automatic synchronization will be throttled. Default: 100000.
        /// </summary>
        public int? SynchronizationMaximumFolderETagUpdateCount { get; set; }

        /// <summary>
        /// Maximum number of server interface exceptions to retry.
        /// </summary>
        public int? MaximumNumberOfServerExceptionsToRetry { get; set; }

        /// <summary>
        /// Maximum consequitive explorer directory enumerate requests to the server before throttling.
        /// </summary>
        public int? MaximumSynchronousEnumerateRequestsBeforeThrottling { get; set; }

        /// <summary>
        /// Interval to wait between two automatic synchronization actions after the maximum number of folder ETag updates has been reached. Default: 30 seconds.
        /// </summary>
        public TimeSpan? SynchronizationThrottlingInterval { get; set; }

        /// <summary>
        /// Automatic synchronization interval. Default: 30 seconds.
        /// </summary>
        public TimeSpan? SynchronizationInterval { get; set; }

        /// <summary>
        /// How often to send drive usage statistics. Default: 30 minutes.
        /// </summary>
        public TimeSpan? SendDriveUsageStatisticsInterval { get; set; }

        /// <summary>
        /// How long a folder can be locally cached. Default: 15 minutes
        /// </summary>
        public TimeSpan? MaximumCachedFolderLifetime { get; set; }

        /// <summary>
        /// How long to wait on consequent explorer directory enumerate request. This can be used to manually throttle network requests if the explorer is spamming the drive with too many requests per second.
        /// </summary>
        public TimeSpan? ExplorerEnumeratePenalty { get; set; }

        /// <summary>
        /// How long to wait on consequent non-explorer directory enumerate request. This can be used to manually throttle network requests if some process is spamming the drive with too many requests per second.
        /// </summary>
        public TimeSpan? NonExplorerEnumeratePenalty { get; set; }

        /// <summary>
        /// How long to wait on consequent non-cacheable process directory enumerate request. This can be used to manually throttle network requests if some process is spamming the drive with too many requests per second.
        /// </summary>
        public TimeSpan? NonCacheableProcessEnumeratePenalty { get; set; }
        
        /// <summary>
        /// How long will the drive throttle driver requests after too many requests core exception.
        /// </summary>
        public TimeSpan? WaitAfterTooManyRequestsCoreExceptionInterval { get; set; }
        
        /// <summary>
        /// This option specifies how long to wait on consequent drive online operation before a read only edit session is activated for the file being read.
        /// </summary>
        public TimeSpan? FileEditSessionActivationInterval { get; set; }
        
        /// <summary>
        /// This option specifies how often to send "keep alive" pings to all open read only edit sessions. When the drive does not receive the ping from a client in two (2) intervals it will close the session.
        /// </summary>
        public TimeSpan? FileEditSessionPushingInterval { get; set; }
        
        /// <summary>
        /// Don't trash locally cached folders that were cached not earlier than this option value defines. Note that such folders can still be trimmed.
        /// </summary>
        public TimeSpan? MinimumCachedFolderLifetime { get; set; }

        /// <summary>
        /// Timeout for core interface operations. Default: 30 seconds.
        /// </summary>
        public TimeSpan? CoreApiTimeout { get; set; }

        /// <summary>
        /// Timeout for core interface upload operations. Default: 30 seconds.
        /// </summary>
        public TimeSpan? CoreApiUploadTimeout { get; set; }

        /// <summary>
        /// Timeout from the last drive activity until sleep mode is triggered. Default: 5 minutes.
        /// </summary>
        public TimeSpan? SleepModeTriggerTime { get; set; }

        /// <summary>
        /// Maximum sleep mode time until it times out. Default: 15 minutes.
        /// </summary>
        public TimeSpan? SleepModeMaximumTime { get; set; }

        /// <summary>
        /// Interval for sleep mode keep alive calls. Default: 1 minute.
        /// </summary>
        public TimeSpan? SleepModeKeepSessionAliveInterval { get; set; }

		/// <summary>
		/// Use OFFLINE &amp; NOT_CONTENT_INDEXED file attributes.
		/// </summary>
		public bool? UseOfflineAndNotIndexedFileAttributes { get; set; }

        /// <summary>
        /// Send log report on each drive mount. Default: false
        /// </summary>
        public bool SendLogReportOnMount { get; set; }

        /// <summary>
        /// Disable online drive log report.
        /// </summary>
        public bool DisableOnlineDriveLogReport { get; set; }

        /// <summary>
        /// Disable drive folder icons via desktop.ini. Default: enabled.
        /// </summary>
        public bool DisableDesktopIniFolderIcons { get; set; }

        /// <summary>
        /// Disable protective filesystem minifilter. Default: enabled.
        /// </summary>
        public bool DisableProtectiveFsFilter { get; set; }

        /// <summary>
        /// Extra options.
        /// </summary>
        public List<object> ExtraOptions { get; set; }
        
        /// <summary>
        /// Free space limit for cache storage. E.g 10%%, 5g. If limit is reached cached chunks will be erased using LRU principle.
        /// </summary>
        public string CacheStorageFreeSpaceLimit { get; set; }

        /// <summary>
        /// Cache storage chunk size. Chunk size must be 64k or greater and must be power of two. Bigger chunk size - better performance. Default: 4MB.
        /// <para> WARNING! The chunk size can be set just once when the cache is created.</para>
        /// </summary>
        /// <example>64k</example>
        /// <example>4m</example>
        /// <example>4194304</example>
        public long? CacheStorageChunkSize { get; set; }

        /// <summary>
        /// Timeout for pulling chunk by offset (size must be <= 1/2 * chunk size). Default: 5 seconds.
        /// <para> NOTE! This timeout is used only when a process asks non chunk-aligned chunk. </para>
        /// </summary>
        public TimeSpan? SynchronousServerReadTimeout { get; set; }

        /// <summary>
        /// Shell item refresh interval.
        /// </summary>
        public TimeSpan? ShellItemRefreshInterval { get; set; }

        /// <summary>
        /// Maximum number of directories per directory. By default there is no limit.
        /// <para>This feature can be used to limit the number of landsape directories. </para>
        /// <para>E.g. with MaximumNumberOfDirectoryDirectories = 1 there will be no landscape directories.</para>
        /// </summary>
        public int? MaximumNumberOfDirectoriesPerDirectory { get; set; }

        /// <summary>
        /// Maximum number of files per directory. By default there is no limit.
        /// <para>This feature can be used to limit the number of landsape directories.</para>
        /// <para> NOTE! If this limit is reached file enumeration will be limited too. </para>
        /// </summary>
        public int? MaximumNumberOfFilesPerDirectory { get; set; }

        /// <summary>
        /// Allow partial cache read in offline mode. Default: false (no).
        /// </summary>
        /// <example>true</example>
        /// <example>false</example>
        public bool? AllowPartialCacheReadInOffline { get; set; }

        /// <summary>
        /// Multipart upload part size. Default: 5MB.
        /// <para> NOTE! The value must be an integral of cache chunk size.
        /// <see cref="MountOptions.CacheStorageChunkSize"/></para>
        /// </summary>
        public long? MultipartUploadPartSize { get; set; }

        /// <summary>
        /// Number of times to try opening the cached file twice. Default: 2.
        /// </summary>
        public int? CacheStorageOpenFileTryCount { get; set; }

        /// <summary>
        /// The time to wait before reopening the cached file in case of error. Default: 50 ms.
        /// </summary>
        public int? CacheStorageOpenFileRetryInterval { get; set; }
    }
}
