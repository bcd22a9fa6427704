// Stand-in for the cloud Core API (stubs/CoreApiServer): a small in-memory server on 127.0.0.1 that serves the routes
// of the ICore members the clients call, keyed by the same SetterManager tokens the client uses.
//
//   CoreApiServer --port N --application-key ID:SECRET --user LOGIN:PASSWORD [--user ...] [--tree FOLDER]
//                 [--read-only /cloud/path ...] [--max-file-size BYTES] [--ignore-pattern REGEX] [--rate-limit N]
//
// --tree copies a local folder tree into the drive; --read-only gives a folder (and what it holds) read rights only;
// --rate-limit answers 429 to a key that sends more than N requests within a second.
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace Talnotix.Stubs.CoreApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var store = new Store();
            var port = 0;
            var applicationKeys = new Dictionary<string, string>();
            var rateLimit = 0;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                var value = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); break;
                    case "--application-key": applicationKeys[value.Split(':')[0]] = value.Substring(value.IndexOf(':') + 1); break;
                    case "--user": store.Users[value.Split(':')[0]] = value.Substring(value.IndexOf(':') + 1); break;
                    case "--tree": store.Import(value); break;
                    case "--read-only": store.ReadOnlyPaths.Add(value); break;
                    case "--max-file-size": store.MaximumFileSize = long.Parse(value); break;
                    case "--ignore-pattern": store.IgnoreFileNamePattern = value; break;
                    case "--rate-limit": rateLimit = int.Parse(value); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }

            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var app = builder.Build();
            var api = new Api(store, applicationKeys, rateLimit);
            app.Run(api.HandleAsync);
            app.Start();
            Console.WriteLine("Listening on " + string.Join(" ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
