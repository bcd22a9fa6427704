/*
 * Creates both ends of a named-pipe channel for IDriveService calls; both sides derive the pipe
 * name the same way, so they meet on one machine. CreateClient returns the proxy from a
 * PipeClient, and CreateServer wraps an optional shared implementation in a singleton-mode
 * PipeServer.
 */
using System;
using System.Security.Principal;
using Talnotix.Common.Extensions;
using Talnotix.Common.Pipes;

namespace Talnotix.Drive.Contracts
{
    public static class DriveServiceConnection
    {
        /// <summary>
        /// Hash of the machine name joined with a fixed text, computed once per process and shared
        /// by client and server.
        /// </summary>
        private static readonly Lazy<string> m_PipeName =
            new Lazy<string>(() => (Environment.MachineName + "Talnotix.Drive_TEST_nJk9haENcMC8jYM2rzz6FmkS").Md5());

        public static IDriveService CreateClient(TimeSpan? connectionTimeout = null, Func<int, bool> serverProcessIdAuthorizationFunction = null)
        {
            var pipeClientOptions = new PipeClientOptions(m_PipeName.Value)
            {
                ConnectionTimeout = connectionTimeout ?? TimeSpan.FromMinutes(1.5),
                ServerProcessIdAuthorizationFunction = serverProcessIdAuthorizationFunction,
            };
            var client = new PipeClient<IDriveService>(pipeClientOptions);

            return client.Get();
        }

        public static PipeServer<IDriveService> CreateServer(Action<Exception> exceptionHandler, TimeSpan readWriteTimeout, IDriveService singletonImplementation = null,
            SecurityIdentifier ownerIdentifier = null, Func<int, bool> clientProcessIdAuthorizationFunction = null)
        {
            var serverOptions = new PipeServerOptions(m_PipeName.Value)
            {
                NumberOfServerInstances = (byte)Math.Min(Math.Max(4, Environment.ProcessorCount * 2), 8),
                ReadWriteTimeout = readWriteTimeout,
                SingletonMode = true,
                ClientProcessIdAuthorizationFunction = clientProcessIdAuthorizationFunction,
            };
            // A null owner keeps whatever owner the options already hold.
            serverOptions.PipeOwner = ownerIdentifier ?? serverOptions.PipeOwner;

            return new PipeServer<IDriveService>(serverOptions, exceptionHandler, singletonImplementation);
        }
    }
}
