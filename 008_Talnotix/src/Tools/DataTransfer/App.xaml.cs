/*
 * Sets up the WPF application's shared services and how code reaches the UI thread. A lazily
 * created SimpleInjector container and a user-agent string are shared process-wide. Initialize
 * logs startup details and starts a memory report in the background. It then creates a named
 * instance guard and exits if that guard already exists; otherwise it registers services.
 * RunInUIThread and RunInUIThreadAsync send work to the stored dispatcher, or run it inline when
 * none is set.
 */
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Pools;
using Talnotix.Common.Extensions;
using Talnotix.Common.Log;
using Talnotix.Common.Utilities;
using Talnotix.Common.Windows;
using SimpleInjector;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Talnotix.Tools.DataTransfer
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App
    {
        public App()
        {
            // The startup page is a relative URI whose text comes from DescriptorConfiguration.
            StartupUri = new Uri(DescriptorConfiguration.SelectConsumer(1300), UriKind.Relative);
        }

        private static readonly ILog _Log = Logger.Get();

        public static Container Container
        {
            get { return _Container.Value; }
        }

        /// <summary>
        /// Lazy's default mode is thread-safe, so every caller gets the same container.
        /// </summary>
        private static readonly Lazy<Container> _Container = new Lazy<Container>(() => new Container());

        public static string UserAgent
        {
            get { return _UserAgent.Value; }
        }

        /// <summary>
        /// Computed once, on first access, from the file's major and minor version plus the full
        /// version string.
        /// </summary>
        private static readonly Lazy<String> _UserAgent = new Lazy<String>(() =>
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return UserAgentHelper.GenerateDataTransferUserAgent(versionInfo.FileMajorPart, versionInfo.FileMinorPart, AssemblyHelper.GetFullVersionString());
        });

        private static Dispatcher _UIDispatcher;
        private String _InstanceKey;
        private Int32 _SessionId;
        private Int32 _ProcessId;
        private ApplicationInstance _Instance;
        private static bool _Verified;

        private void Initialize(String[] args)
        {
            // A line of 48 '=' characters marks where a new run begins in the log.
            _Log.Info(new String('=', 48));
            // When arguments exist, they are joined with a separator and wrapped in prefix and
            // suffix text; otherwise fixed text is logged instead.
            _Log.InfoFormat(DescriptorConfiguration.SelectConsumer(658), UserAgent, args.Any() ? DescriptorConfiguration.SelectConsumer(790) + string.Join(DescriptorConfiguration.SelectConsumer(830), args) + DescriptorConfiguration.SelectConsumer(836) : DescriptorConfiguration.SelectConsumer(750));
            _Log.Info(string.Format(DescriptorConfiguration.SelectConsumer(842), Environment.MachineName, _SessionId, Environment.UserName) + DescriptorConfiguration.SelectConsumer(936) + ProcessHelper.GetSidStringByProcessId(_ProcessId) + DescriptorConfiguration.SelectConsumer(836));
            _Log.Info(DescriptorConfiguration.SelectConsumer(950) + _InstanceKey + DescriptorConfiguration.SelectConsumer(1014));
            LogMemoryUsage();
            // The guard name is the namespace, a separator and the CRC32 of the instance key, so
            // the same key always yields the same name.
            _Instance = new ApplicationInstance(typeof(App).Namespace + DescriptorConfiguration.SelectConsumer(1042) + CryptographyExtensions.Crc32(_InstanceKey));
            // If the guard was not created, the process exits with code 0 before any service is
            // registered.
            if (!_Instance.IsCreated)
            {
                _Log.Warn(DescriptorConfiguration.SelectConsumer(1048));
                Environment.Exit(0);
                return;
            }
            RegisterServices(_UIDispatcher);
        }

        private static void LogMemoryUsage()
        {
            // Runs on the thread pool so startup is not delayed, and any exception is swallowed.
            Task.Run(() =>
            {
                try
                {
                    _Log.Info(DescriptorConfiguration.SelectConsumer(16910) + SystemHelper.GetMemoryDescription());
                }
                catch { }
            });
        }

        public static void RegisterServices(Dispatcher uiDispatcher)
        {
            Container.RegisterInstance<IDialogService>(new DialogService(uiDispatcher));
            Container.RegisterInstance<IProjectService>(new ProjectService());
            // 1024 * 1024 * 64 evaluates to 67,108,864.
            Container.RegisterInstance<ITalnotixService>(new TalnotixService(1024 * 1024 * 64));
            Container.RegisterInstance<IDiskService>(new DiskService(ConfigurationHelper.ReadString(DescriptorConfiguration.SelectConsumer(1252))));
            // The static flag limits Verify to the first call in the process.
            if (!_Verified)
            {
                _Verified = true;
                Container.Verify();
            }
        }

        public static void RunInUIThreadAsync(Action uiAction)
        {
            // With no dispatcher, the action runs synchronously on the caller's thread.
            if (_UIDispatcher == null)
            {
                uiAction();
                return;
            }
            // The caller returns at once while a pool thread waits on Invoke, and exceptions from
            // the action are logged instead of thrown.
            Task.Run(() =>
            {
                try
                {
                    _UIDispatcher.Invoke(uiAction);
                }
                catch (Exception ex)
                {
                    _Log.Error(DescriptorConfiguration.SelectConsumer(16958), ex);
                }
            });
        }

        public static void RunInUIThread(Action uiAction)
        {
            // Invoke blocks until the action has run on the dispatcher thread, and its exceptions
            // reach the caller.
            if (_UIDispatcher != null)
            {
                _UIDispatcher.Invoke(uiAction);
                return;
            }
            uiAction();
        }
    }
}
