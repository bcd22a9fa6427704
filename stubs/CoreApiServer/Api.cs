// Stand-in for the cloud Core API (stubs/CoreApiServer): the routes, keyed by the client's SetterManager tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talnotix.Common.WebApi.Client;
using Talnotix.Core.Contracts.Model.Drive;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Model.Login;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Core.Contracts.Requests.Login;
using Talnotix.Core.Contracts.Utilities;
using static Talnotix.Core.Client.Polices.SetterManager;

namespace Talnotix.Stubs.CoreApiServer
{
    public sealed class Api
    {
        private sealed class Failure : Exception
        {
            public readonly HttpStatusCode Status;
            public readonly string Code;

            public Failure(HttpStatusCode status, string code, string message)
                : base(message)
            {
                Status = status;
                Code = code;
            }
        }

        private readonly Store m_Store;
        private readonly Dictionary<string, string> m_ApplicationKeys;
        private readonly Dictionary<string, string> m_SessionKeys = new Dictionary<string, string>();
        private readonly Dictionary<string, (DateTime Second, int Count)> m_Requests = new Dictionary<string, (DateTime, int)>();
        private readonly int m_RateLimit;

        public Api(Store store, Dictionary<string, string> applicationKeys, int rateLimit)
        {
            m_Store = store;
            m_ApplicationKeys = applicationKeys;
            m_RateLimit = rateLimit;
        }

        public async Task HandleAsync(HttpContext context)
        {
            var request = context.Request;
            var route = request.Path.Value.Trim('/');
            try
            {
                if (request.Method == "GET" && route == StopVisitor(958))
                {
                    await WriteAsync(context, HttpStatusCode.OK, new { }).ConfigureAwait(false);
                    return;
                }

                var body = new MemoryStream();
                await request.Body.CopyToAsync(body).ConfigureAwait(false);
                var isSessionKeyRoute = request.Method == "POST" && route == StopVisitor(3670);
                Authenticate(context, isSessionKeyRoute ? m_ApplicationKeys : m_SessionKeys);
                object result;
                var status = HttpStatusCode.OK;
                lock (m_Store.SyncRoot)
                {
                    result = isSessionKeyRoute ? CreateSessionKey(Read<CreateSessionKeyRequest>(body)) : Dispatch(request, route, body.ToArray(), ref status);
                }
                if (isSessionKeyRoute)
                    status = HttpStatusCode.Created;
                await WriteAsync(context, status, result).ConfigureAwait(false);
            }
            catch (Failure failure)
            {
                await WriteAsync(context, failure.Status, new { code = failure.Code, message = failure.Message }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks the request's signature (see <see cref="ApiClient"/>) against the keys, and the rate limit.
        /// </summary>
        private void Authenticate(HttpContext context, Dictionary<string, string> keys)
        {
            var authorization = context.Request.Headers["Authorization"].ToString();
            var prefix = ApiClient.AuthorizationScheme + " ";
            var separator = authorization.IndexOf(':');
            if (!authorization.StartsWith(prefix, StringComparison.Ordinal) || separator < 0)
                throw new Failure(HttpStatusCode.Unauthorized, "Unauthorized", "The request is not signed.");
            var keyId = authorization.Substring(prefix.Length, separator - prefix.Length);
            var target = context.Features.Get<IHttpRequestFeature>().RawTarget;
            lock (m_Store.SyncRoot)
            {
                if (!keys.TryGetValue(keyId, out var secret) ||
                    ApiClient.ComputeSignature(secret, context.Request.Method, target, context.Request.Headers["Date"].ToString()) != authorization.Substring(separator + 1))
                    throw new Failure(HttpStatusCode.Unauthorized, "Unauthorized", "The access key or its signature is not valid.");

                var now = DateTime.UtcNow;
                var second = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
                m_Requests.TryGetValue(keyId, out var counter);
                counter = counter.Second == second ? (second, counter.Count + 1) : (second, 1);
                m_Requests[keyId] = counter;
                if (m_RateLimit > 0 && counter.Count > m_RateLimit)
                    throw new Failure(HttpStatusCode.TooManyRequests, "TooManyRequests", "Too many requests.");
            }
        }

        private SessionKey CreateSessionKey(CreateSessionKeyRequest request)
        {
            if (request?.LoginId == null || !m_Store.Users.TryGetValue(request.LoginId, out var password) || password != request.Password)
                throw new Failure(HttpStatusCode.Unauthorized, "Unauthorized", "The login id or the password is wrong.");
            var key = new SessionKey { AccessKeyId = CoreApiServer.Store.NewId(), SecretAccessKey = CoreApiServer.Store.NewId() };
            m_SessionKeys[key.AccessKeyId] = key.SecretAccessKey;
            return key;
        }

        private object Dispatch(HttpRequest request, string route, byte[] body, ref HttpStatusCode status)
        {
            var query = request.Query;
            switch (request.Method + " " + route)
            {
                case var r when r == "GET " + StopVisitor(3142):
                    return new DriveConfiguration { MaximumFileSize = m_Store.MaximumFileSize, IgnoreFileNamePattern = m_Store.IgnoreFileNamePattern };
                case var r when r == "GET " + StopVisitor(3780):
                    return Enumerate(query["FolderId"].ToString());
                case var r when r == "POST " + StopVisitor(1170):
                    status = HttpStatusCode.Created;
                    return CreateFolder(query["ParentId"], Read<CreateFolderRequest>(body));
                case var r when r == "GET " + StopVisitor(1222):
                    return m_Store.ToEntry(GetFolder(query["FolderId"]));
                case var r when r == "GET " + StopVisitor(1316):
                    return m_Store.ToEntry(GetFile(query["FileId"]));
                case var r when r == "POST " + StopVisitor(1864) || r == "POST " + StopVisitor(1914):
                    status = HttpStatusCode.Created;
                    return Upload(request, query["ParentId"], query["FileId"], query["ParentVersionId"], body);
                case var r when r == "POST " + StopVisitor(2028) || r == "POST " + StopVisitor(2098):
                    return InitiateMultipart(query["ParentId"], query["FileId"], Read<InitiateMultipartFileUploadRequest>(body));
                case var r when r == "PUT " + StopVisitor(2164):
                    return UploadPart(request, query["VersionId"], int.Parse(query["PartNumber"], CultureInfo.InvariantCulture), body);
                case var r when r == "POST " + StopVisitor(2284):
                    status = HttpStatusCode.Created;
                    return CompleteMultipart(query["VersionId"]);
            }
            throw new Failure(HttpStatusCode.NotFound, "NotFound", "No route " + request.Method + " /" + route + ".");
        }

        /// <summary>
        /// The client glues the listing type after the folder id with the token of 3820 ("...?FolderId=id" + token +
        /// "folderonly"); ids hold no such token.
        /// </summary>
        private IFileSystemEntry[] Enumerate(string folderIdAndType)
        {
            var marker = folderIdAndType.IndexOf(StopVisitor(3820), StringComparison.Ordinal);
            var type = FileSystemEnumerationType.All;
            if (marker >= 0 && !Enum.TryParse(folderIdAndType.Substring(marker + StopVisitor(3820).Length), true, out type))
                throw new Failure(HttpStatusCode.BadRequest, "BadRequest", "Unknown listing type.");
            var folder = GetFolder(marker >= 0 ? folderIdAndType.Substring(0, marker) : folderIdAndType);
            var entries = new List<IFileSystemEntry>();
            if (type != FileSystemEnumerationType.FilesOnly)
                entries.AddRange(m_Store.Folders.Values.Where(f => f.ParentId == folder.Id).OrderBy(f => f.Name).Select(m_Store.ToEntry));
            if (type != FileSystemEnumerationType.FolderOnly)
                entries.AddRange(m_Store.Files.Values.Where(f => f.ParentId == folder.Id).OrderBy(f => f.Name).Select(m_Store.ToEntry));
            return entries.ToArray();
        }

        private FolderEntry CreateFolder(string parentId, CreateFolderRequest request)
        {
            var parent = GetWritableFolder(parentId);
            CheckName(parent.Id, request?.Name);
            return m_Store.ToEntry(m_Store.AddFolder(parent.Id, request.Name));
        }

        private FileEntry Upload(HttpRequest request, string parentId, string fileId, string parentVersionId, byte[] body)
        {
            CheckMd5(request, body);
            return Save(fileId, parentVersionId, parentId, Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers[StopVisitor(2708)].ToString())), body);
        }

        /// <summary>
        /// A new file in the parent, or a new version of the file when its current version is the parent version.
        /// </summary>
        private FileEntry Save(string fileId, string parentVersionId, string parentId, string name, byte[] content)
        {
            if (content.Length > m_Store.MaximumFileSize)
                throw new Failure(HttpStatusCode.BadRequest, "FileTooLarge", "The file is too large.");
            if (fileId == null)
            {
                var parent = GetWritableFolder(parentId);
                CheckName(parent.Id, name);
                return m_Store.ToEntry(m_Store.AddFile(parent.Id, name, content));
            }
            var file = GetFile(fileId);
            GetWritableFolder(file.ParentId);
            if (parentVersionId != null && file.Versions.Last().VersionId != parentVersionId)
                throw new Failure(HttpStatusCode.Conflict, "VersionConflict", "The file has a newer version.");
            m_Store.AddVersion(file, content);
            return m_Store.ToEntry(file);
        }

        private MultipartFileUploadSession InitiateMultipart(string parentId, string fileId, InitiateMultipartFileUploadRequest request)
        {
            if (fileId == null)
                CheckName(GetWritableFolder(parentId).Id, request.Name);
            else
                GetFile(fileId);
            var versionId = CoreApiServer.Store.NewId();
            m_Store.UploadSessions[versionId] = new CoreApiServer.Store.UploadSession
            {
                ParentId = parentId, FileId = fileId, ParentVersionId = request.ParentVersionId, Name = request.Name, FileSize = request.FileSize
            };
            return new MultipartFileUploadSession { VersionId = versionId };
        }

        private UploadFilePartResult UploadPart(HttpRequest request, string versionId, int partNumber, byte[] body)
        {
            if (!m_Store.UploadSessions.TryGetValue(versionId ?? string.Empty, out var session))
                throw new Failure(HttpStatusCode.NotFound, "NotFound", "No such upload.");
            CheckMd5(request, body);
            session.Parts[partNumber] = body;
            return new UploadFilePartResult { PartNumber = partNumber, ETag = Convert.ToBase64String(CoreApiServer.Store.Md5(body)) };
        }

        private FileEntry CompleteMultipart(string versionId)
        {
            if (!m_Store.UploadSessions.TryGetValue(versionId ?? string.Empty, out var session))
                throw new Failure(HttpStatusCode.NotFound, "NotFound", "No such upload.");
            var content = session.Parts.Values.SelectMany(p => p).ToArray();
            if (content.Length != session.FileSize)
                throw new Failure(HttpStatusCode.BadRequest, "BadRequest", "The parts do not add up to the file size.");
            m_Store.UploadSessions.Remove(versionId);
            return Save(session.FileId, session.ParentVersionId, session.ParentId, session.Name, content);
        }

        private static void CheckMd5(HttpRequest request, byte[] body)
        {
            var md5 = request.Headers["Content-MD5"].ToString();
            if (md5.Length > 0 && md5 != Convert.ToBase64String(CoreApiServer.Store.Md5(body)))
                throw new Failure(HttpStatusCode.BadRequest, "BadRequest", "The content does not match its MD5.");
        }

        private CoreApiServer.Store.Folder GetFolder(string folderId)
        {
            if (folderId == null || !m_Store.Folders.TryGetValue(folderId, out var folder))
                throw new Failure(HttpStatusCode.NotFound, "NotFound", "No such folder.");
            return folder;
        }

        private CoreApiServer.Store.Folder GetWritableFolder(string folderId)
        {
            var folder = GetFolder(folderId);
            if (!m_Store.AccessOf(folder).Has(FolderAccess.Modify))
                throw new Failure(HttpStatusCode.Forbidden, "AccessDenied", "The folder may not be changed.");
            return folder;
        }

        private CoreApiServer.Store.File GetFile(string fileId)
        {
            if (fileId == null || !m_Store.Files.TryGetValue(fileId, out var file))
                throw new Failure(HttpStatusCode.NotFound, "NotFound", "No such file.");
            return file;
        }

        private void CheckName(string parentId, string name)
        {
            try
            {
                RequestValidator.ValidateFileSystemEntryName(name);
            }
            catch (ArgumentException e)
            {
                throw new Failure(HttpStatusCode.BadRequest, "BadRequest", e.Message);
            }
            if (m_Store.NameTaken(parentId, name))
                throw new Failure(HttpStatusCode.Conflict, "NameConflict", "The name " + name + " is already taken.");
        }

        private static T Read<T>(MemoryStream body)
        {
            return Read<T>(body.ToArray());
        }

        private static T Read<T>(byte[] body)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(body), CoreJsonSettings.RestSettings);
        }

        private static Task WriteAsync(HttpContext context, HttpStatusCode status, object result)
        {
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(result, CoreJsonSettings.RestSettings));
        }
    }
}
