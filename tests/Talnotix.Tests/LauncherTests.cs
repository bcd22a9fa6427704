using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ExitCodeTracking;
using Xunit;

namespace Talnotix.Tests
{
    /// <summary>
    /// Runs the built Launcher as a process, from a copy of its folder, with the kernel32 and installer
    /// stand-ins of stubs/ (the installer is the token s40 looked up on PATH).
    /// </summary>
    public class LauncherTests
    {
        private readonly string m_Folder;
        private readonly string m_Package;
        private readonly string m_InstallerLog;

        public LauncherTests()
        {
            m_Folder = TestPaths.NewTempDirectory();
            foreach (var file in Directory.GetFiles(TestPaths.Output("001_ExitCodeTracking", "net10.0")))
                File.Copy(file, Path.Combine(m_Folder, Path.GetFileName(file)));
            m_Package = Path.Combine(m_Folder, "setup.msi");
            File.WriteAllText(m_Package, "package");
            m_InstallerLog = Path.Combine(m_Folder, "installer.log");
        }

        private Process Start(int installerExitCode, int installerDelay, params string[] args)
        {
            var info = new ProcessStartInfo(Path.Combine(m_Folder, "Launcher")) { UseShellExecute = false, RedirectStandardError = true };
            foreach (var arg in args)
                info.ArgumentList.Add(arg);
            info.Environment["PATH"] = Path.Combine(TestPaths.RepositoryRoot, "stubs", "installer") + ":" + Environment.GetEnvironmentVariable("PATH");
            info.Environment["TMPDIR"] = m_Folder;
            info.Environment["MSIEXEC_EXIT_CODE"] = installerExitCode.ToString();
            info.Environment["MSIEXEC_DELAY"] = installerDelay.ToString();
            info.Environment["MSIEXEC_LOG"] = m_InstallerLog;
            var process = Process.Start(info);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        private int Run(int installerExitCode, params string[] args)
        {
            using (var process = Start(installerExitCode, 0, args))
            {
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        private string Log => File.ReadAllText(Path.Combine(m_Folder, "Launcher.s28"));
        private string ExitCodeFile => Path.Combine(m_Folder, "s0");
        private string InstallerArguments => File.Exists(m_InstallerLog) ? File.ReadAllText(m_InstallerLog) : null;

        [Fact]
        public void InstallRunsTheInstallerAndRecordsItsCode()
        {
            Assert.Equal(0, Run(0, "S416", m_Package));

            Assert.Equal("0", File.ReadAllText(ExitCodeFile));
            Assert.StartsWith("s434" + m_Package + "s446" + Path.Combine(m_Folder, "setup.s370") + "s466s316", InstallerArguments);
            Assert.Contains("s198s1280s962", Log);
        }

        [Fact]
        public void SilentArgumentSelectsSilentDisplay()
        {
            Assert.Equal(0, Run(0, "s416", m_Package, "s212"));

            Assert.EndsWith("s466s346\n", InstallerArguments);
        }

        [Fact]
        public void FailingInstallerCodeIsStoredAndEndsWithOne()
        {
            // A process exit status holds 8 bits here, so the stand-in's 1603 arrives as 67.
            Assert.Equal(1, Run(1603, "s416", m_Package));

            Assert.Equal((1603 & 0xFF).ToString(), File.ReadAllText(ExitCodeFile));
            Assert.Contains("s66s1280s810", Log);
        }

        [Fact]
        public void AcceptsOnlyTheInstallerSuccessCodes()
        {
            var store = new ExitCodeStore(m_Folder);

            Assert.True(store.IsAcceptableExitCode(0));
            Assert.True(store.IsAcceptableExitCode(1641));
            Assert.True(store.IsAcceptableExitCode(3010));
            Assert.False(store.IsAcceptableExitCode(1603));
        }

        [Fact]
        public void MissingArgumentsOrUnknownCommandLogUsage()
        {
            Assert.Equal(1, Run(0, "s416"));
            Assert.Equal(1, Run(0, "remove", m_Package));

            Assert.Equal(2, Log.Split("s1056").Length - 1);
            Assert.Null(InstallerArguments);
            Assert.False(File.Exists(ExitCodeFile));
        }

        [Fact]
        public void MissingPackageIsRefusedWithoutInstaller()
        {
            Assert.Equal(1, Run(0, "s416", Path.Combine(m_Folder, "absent.msi")));

            Assert.Contains("s234" + Path.Combine(m_Folder, "absent.msi") + "s308", Log);
            Assert.Null(InstallerArguments);
        }

        [Fact]
        public void SecondLauncherRefusesWhileOneRuns()
        {
            using (var first = Start(0, 5, "s416", m_Package))
            {
                while (InstallerArguments == null && !first.HasExited)
                    Thread.Sleep(50);
                File.Delete(ExitCodeFile);

                using (var second = Start(1603, 0, "s416", m_Package))
                {
                    Assert.True(second.WaitForExit(60000));
                    Assert.False(File.Exists(ExitCodeFile));
                    Assert.Contains("s66s1280s80", Log);
                }
                Assert.True(first.WaitForExit(60000));
                Assert.Equal(0, first.ExitCode);
            }
        }
    }
}
