using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Talnotix.Common.WebApi.Client;
using Talnotix.Core.Client;
using Talnotix.Core.Contracts;

namespace Talnotix.Tests.Core
{
    /// <summary>
    /// Starts the stand-in Core API server (stubs/CoreApiServer) on a free loopback port, with one user, one
    /// application key pair and a small drive: /Docs/a.txt, /Docs/Sub and a read-only /Locked.
    /// </summary>
    public sealed class CoreApiServerFixture : IDisposable
    {
        public const string ApplicationKeyId = "appkey";
        public const string ApplicationSecret = "appsecret";
        public const string LoginId = "alice";
        public const string Password = "wonderland";

        private readonly Process m_Server;

        public CoreApiServerFixture()
        {
            var tree = TestPaths.NewTempDirectory();
            Directory.CreateDirectory(Path.Combine(tree, "Docs", "Sub"));
            Directory.CreateDirectory(Path.Combine(tree, "Locked"));
            File.WriteAllText(Path.Combine(tree, "Docs", "a.txt"), "hello");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            EndpointUrl = "http://127.0.0.1:" + port;

            var info = new ProcessStartInfo(Path.Combine(TestPaths.Output("stubs/CoreApiServer", "net10.0"), "CoreApiServer"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            foreach (var arg in new[] { "--port", port.ToString(), "--application-key", ApplicationKeyId + ":" + ApplicationSecret,
                         "--user", LoginId + ":" + Password, "--tree", tree, "--read-only", "/Locked" })
                info.ArgumentList.Add(arg);
            m_Server = Process.Start(info);
            string line;
            while ((line = m_Server.StandardOutput.ReadLine()) != null && !line.StartsWith("Listening on", StringComparison.Ordinal))
            {
            }
        }

        public string EndpointUrl { get; }

        public ICore Create(string accessKeyId, string secretAccessKey)
        {
            return CoreClientFactory.Create(new ApiCredentials(EndpointUrl, accessKeyId, secretAccessKey, null, null, null, "tests"));
        }

        public void Dispose()
        {
            m_Server.Kill();
            m_Server.Dispose();
        }
    }
}
