using System;
using System.Diagnostics;
using System.IO;
using Talnotix.Common.WebApi.Client;
using Talnotix.Common.Windows;
using Talnotix.Common.Windows.Utils;
using Talnotix.Drive.Contracts.Model;
using Xunit;

namespace Talnotix.Tests.Windows
{
    public class WindowsHelperTests
    {
        [Fact]
        public void CurrentProcessMainModuleIsThisProcess()
        {
            using (var process = Process.GetCurrentProcess())
            {
                Assert.Equal(process.MainModule.FileName, ProcessHelper.CurrentProcessMainModuleFileName.Value);
                Assert.Equal(Path.GetDirectoryName(process.MainModule.FileName), ProcessHelper.CurrentProcessMainModuleDirectoryPath.Value);
            }
        }

        [Fact]
        public void BandwidthTextIsReadInKilobitsPerSecond()
        {
            Assert.Equal(100, ByteSize.Parse("100Kbps"));
            Assert.Equal(10000, ByteSize.Parse("10mbps"));
            Assert.Equal(1000000, ByteSize.Parse("1Gbps"));
            Assert.Throws<FormatException>(() => ByteSize.Parse("fast"));
            Assert.Throws<FormatException>(() => ByteSize.Parse("100"));
        }

        [Fact]
        public void SettingsAreReadOrFallBackToTheDefault()
        {
            Assert.Equal("1Mbps", ConfigurationHelper.ReadString("MaximumBandwidth"));
            Assert.Equal(12, ConfigurationHelper.ReadOrDefault("MaximumTaskCount", 8));
            Assert.Equal(8, ConfigurationHelper.ReadOrDefault("MaximumBandwidth", 8));
            Assert.Null(ConfigurationHelper.ReadString("Missing"));
            Assert.Equal(5, ConfigurationHelper.ReadOrDefault("Missing", 5));
        }

        [Fact]
        public void SecondInstanceOfTheSameNameIsRefused()
        {
            var name = "Talnotix.Tests." + Guid.NewGuid().ToString("N");

            Assert.True(new ApplicationInstance(name).IsCreated);
            Assert.False(new ApplicationInstance(name).IsCreated);
            Assert.True(new ApplicationInstance(name + ".other").IsCreated);
        }

        [Fact]
        public void DriveCredentialsConvertToAndFromApiCredentials()
        {
            var api = new ApiCredentials("https://core", "id", "secret", "http://proxy:8080", "user", "pass", "agent");

            var drive = DriveApiCredentials.FromApiCredentials("login", "user-id", api);
            var back = drive.ToApiCredentials();

            Assert.Equal("login", drive.LoginId);
            Assert.Equal(new Uri("http://proxy:8080"), back.ProxyUrl);
            Assert.Equal(new[] { api.EndpointUrl, api.AccessKeyId, api.SecretAccessKey, api.ProxyUserName, api.ProxyPassword, api.UserAgent },
                new[] { back.EndpointUrl, back.AccessKeyId, back.SecretAccessKey, back.ProxyUserName, back.ProxyPassword, back.UserAgent });
            Assert.Null(new ApiCredentials("https://core", "id", "secret", "", null, null, null).ProxyUrl);
        }
    }
}
