/*
 * Wraps the Talnotix core web API as typed async calls on top of ApiClient: sessions, folder and
 * file entries, file content, previews, uploads, logs, drive setup, search and edit sessions. Each
 * public method validates its request, builds a URL with GetApiUrl from a route value and an
 * anonymous object of ids, and hands it to InvokeApiAsync or InvokeApiAsStreamAsync along with the
 * HTTP method and the status codes it accepts. Optional callbacks add request headers before
 * sending, or read response headers afterwards. Uploads come in three shapes: single-shot,
 * multipart (initiate, send parts, complete), and two-step (initiate with the stream, then
 * complete). No per-instance state is kept here; the status code arrays and the JSON settings are
 * shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Talnotix.Common.Extensions;
using Talnotix.Common.Log;
using Talnotix.Common.WebApi.Client;
using Talnotix.Core.Client.Polices;
using Talnotix.Core.Contracts;
using Talnotix.Core.Contracts.Model.Account;
using Talnotix.Core.Contracts.Model.Drive;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Model.Login;
using Talnotix.Core.Contracts.Model.Ping;
using Talnotix.Core.Contracts.Model.Search;
using Talnotix.Core.Contracts.Requests.Ad;
using Talnotix.Core.Contracts.Requests.Drive;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Core.Contracts.Requests.Log;
using Talnotix.Core.Contracts.Requests.Login;
using Talnotix.Core.Contracts.Requests.Search;
using Talnotix.Core.Contracts.Utilities;
using Newtonsoft.Json;

namespace Talnotix.Core.Client.States
{
	/// <summary>
	/// Implements ICore and ICoreTests over the ApiClient base, which performs the actual HTTP
	/// exchange and JSON handling.
	/// </summary>
	internal class CoreClient : ApiClient, ICore, ICoreTests
	{
		private static readonly ILog log;

		/// <summary>
		/// Accepted-status sets are built once in the static constructor and reused by every call,
		/// so no array is allocated per request.
		/// </summary>
		private static readonly HttpStatusCode[] okStatusCodes;

		/// <summary>
		/// Used for enumeration, where a NotModified reply to an If-None-Match tag counts as
		/// success rather than an error.
		/// </summary>
		private static readonly HttpStatusCode[] okOrNotModifiedStatusCodes;

		private static readonly HttpStatusCode[] createdStatusCodes;

		/// <summary>
		/// Used for ranged downloads, where the server may answer with partial content instead of
		/// the whole body.
		/// </summary>
		private static readonly HttpStatusCode[] okOrPartialContentStatusCodes;

		static CoreClient()
		{
			DecoratorExceptionStatus.PrintBroadcaster();
			log = Logger.Get();
			okStatusCodes = new HttpStatusCode[] { HttpStatusCode.OK };
			okOrNotModifiedStatusCodes = new HttpStatusCode[] { HttpStatusCode.OK, HttpStatusCode.NotModified };
			createdStatusCodes = new HttpStatusCode[] { HttpStatusCode.Created };
			okOrPartialContentStatusCodes = new HttpStatusCode[] { HttpStatusCode.OK, HttpStatusCode.PartialContent };
		}

		/// <summary>
		/// These settings serve the base class's request and response serialization and the manual
		/// FromJson parse in EnumerateFileSystemEntriesAsync, so both paths read entries the same
		/// way.
		/// </summary>
		protected override JsonSerializerSettings JsonSettings => CoreJsonSettings.RestSettings;

		public Task<PingInfo> PingAsync()
		{
			return InvokeApiAsync<PingInfo>(GetApiUrl(SetterManager.StopVisitor(958)), HttpMethod.Get, okStatusCodes);
		}

		public Task<AccountInfo> GetAccountInfoAsync()
		{
			return InvokeApiAsync<AccountInfo>(GetApiUrl(SetterManager.StopVisitor(970)), HttpMethod.Get, okStatusCodes);
		}

		/// <summary>
		/// Handles one redirect: if the first POST raises ApiRedirectException, the same request is
		/// posted once to the given Location. A second redirect is not caught and reaches the
		/// caller.
		/// </summary>
		public async Task<SessionKey> CreateSessionKeyAsync(CreateSessionKeyRequest request)
		{
			request.Validate();
			try
			{
				return await InvokeApiAsync<SessionKey>(GetApiUrl(SetterManager.StopVisitor(3670)), HttpMethod.Post, createdStatusCodes, request);
			}
			catch (ApiRedirectException redirect)
			{
				return await InvokeApiAsync<SessionKey>(redirect.Location, HttpMethod.Post, createdStatusCodes, request);
			}
		}

		public Task<SessionKey> VerifyOneTimePasswordAsync(VerifyOneTimePasswordRequest request)
		{
			request.Validate();
			// AccessKeyId goes into the URL, and the whole request is also sent as the PUT body.
			return InvokeApiAsync<SessionKey>(GetApiUrl(SetterManager.StopVisitor(998), new
			{
				AccessKeyId = request.AccessKeyId
			}), HttpMethod.Put, okStatusCodes, request);
		}

		public Task KeepSessionKeyAliveAsync()
		{
			return InvokeApiAsync(GetApiUrl(SetterManager.StopVisitor(1066)), HttpMethod.Put, okStatusCodes);
		}

		public Task DeleteSessionKeyAsync(DeleteSessionKeyRequest request)
		{
			request.Validate();
			return InvokeApiAsync(GetApiUrl(SetterManager.StopVisitor(1110), new
			{
				AccessKeyId = request.AccessKeyId
			}), HttpMethod.Delete, okStatusCodes);
		}

		/// <summary>
		/// Lists the entries of a folder and reports any tags the server returns, so callers can
		/// make conditional repeat requests.
		/// </summary>
		public async Task<EnumerationResponse> EnumerateFileSystemEntriesAsync(EnumerateFileSystemEntriesRequest request)
		{
			request.Validate();
			string apiUrl = GetApiUrl(SetterManager.StopVisitor(3780), new
			{
				FolderId = request.FolderId
			});
			// A Type of 0 is the enum default and adds nothing to the URL. Any other value is
			// appended as its lower-case enum name.
			if (request.Type != 0)
			{
				apiUrl = apiUrl + SetterManager.StopVisitor(3820) + request.Type.ToString().ToLowerInvariant();
			}
			// Request values are copied to locals, and rootETag and eTagGeneration are declared
			// here, so the request and response callbacks can read and write them by capture.
			string[] processNames = request.DriveProcessNames;
			string eTag = request.ETag;
			string rootETag = null;
			string eTagGeneration = null;
			using (StreamResponse response = await InvokeApiAsStreamAsync(apiUrl, HttpMethod.Get, okOrNotModifiedStatusCodes, null, delegate(HttpRequestMessage r)
			{
				// With a stored tag, an If-None-Match header is added. The same route value wraps
				// the tag on both sides before it is parsed as an entity tag.
				if (!string.IsNullOrEmpty(eTag))
				{
					r.Headers.IfNoneMatch.Add(new EntityTagHeaderValue(SetterManager.StopVisitor(3702) + eTag + SetterManager.StopVisitor(3702)));
				}
				AddDriveProcessNamesHeader(r, processNames);
			}, delegate(HttpResponseMessage r)
			{
				IEnumerable<string> values;
				// Only the first value of each response header is kept. If a header is absent, its
				// local stays null.
				if (r.Headers.TryGetValues(SetterManager.StopVisitor(3708), out values))
				{
					rootETag = values.FirstOrDefault();
				}
				if (r.Headers.TryGetValues(SetterManager.StopVisitor(3738), out values))
				{
					eTagGeneration = values.FirstOrDefault();
				}
			}).ConfigureAwait(continueOnCapturedContext: false))
			{
				// These locals are read after the await, so any values the response callback
				// stored are already in place.
				string text = await response.Stream.ReadAsStringAsync(Encoding.UTF8).ConfigureAwait(continueOnCapturedContext: false);
				// An empty body, as a NotModified reply can have, gives null Entries instead of a
				// parse failure. The caller then tells "unchanged" from "empty folder" by Entries
				// being null rather than an empty array.
				IFileSystemEntry[] entries = string.IsNullOrEmpty(text) ? null : text.FromJson<IFileSystemEntry[]>(JsonSettings);
				return new EnumerationResponse
				{
					ETag = response.ETag,
					RootETag = rootETag,
					Entries = entries,
					ETagGeneration = eTagGeneration
				};
			}
		}

		public Task<FolderEntry> CreateFolderAsync(CreateFolderRequest request)
		{
			request.Validate();
			return InvokeApiAsync<FolderEntry>(GetApiUrl(SetterManager.StopVisitor(1170), new
			{
				ParentId = request.ParentId
			}), HttpMethod.Post, createdStatusCodes, request);
		}

		public Task<FolderEntry> GetFolderInfoAsync(GetFolderInfoRequest request)
		{
			request.Validate();
			return InvokeApiAsync<FolderEntry>(GetApiUrl(SetterManager.StopVisitor(1222), new
			{
				FolderId = request.FolderId
			}), HttpMethod.Get, okStatusCodes);
		}

		public Task<FolderEntry> MoveFolderAsync(MoveFolderRequest request)
		{
			request.Validate();
			return InvokeApiAsync<FolderEntry>(GetApiUrl(SetterManager.StopVisitor(1262), new
			{
				FolderId = request.FolderId
			}), HttpMethod.Put, okStatusCodes, request);
		}

		public Task DeleteFolderAsync(DeleteFolderRequest request)
		{
			request.Validate();
			// Uses the same route value as GetFolderInfoAsync, so only the HTTP method tells a
			// lookup from a delete.
			return InvokeApiAsync(GetApiUrl(SetterManager.StopVisitor(1222), new
			{
				FolderId = request.FolderId
			}), HttpMethod.Delete, okStatusCodes);
		}

		public Task<FileEntry> GetFileInfoAsync(GetFileInfoRequest request)
		{
			request.Validate();
			return InvokeApiAsync<FileEntry>(GetApiUrl(SetterManager.StopVisitor(1316), new
			{
				FileId = request.FileId
			}), HttpMethod.Get, okStatusCodes);
		}

		public Task<FileEntry> MoveFileAsync(MoveFileRequest request)
		{
			request.Validate();
			return InvokeApiAsync<FileEntry>(GetApiUrl(SetterManager.StopVisitor(1348), new
			{
				FileId = request.FileId
			}), HttpMethod.Put, okStatusCodes, request);
		}

		public Task<StreamResponse> GetFileContentAsync(GetFileContentRequest request)
		{
			request.Validate();
			// When VersionId is set, that version's content is fetched in place of the file's
			// current one. The same fallback is used by the other content, preview, thumbnail and
			// text calls.
			return InvokeApiAsStreamAsync(GetApiUrl(SetterManager.StopVisitor(1394), new
			{
				FileId = request.VersionId ?? request.FileId
			}), HttpMethod.Get, okOrPartialContentStatusCodes, null, delegate(HttpRequestMessage r)
			{
				AddDriveProcessNamesHeader(r, request.DriveProcessNames);
				// A To of -1 means an open range: From 100 and To -1 gives "bytes=100-", while
				// From 0 and To 99 asks for the first 100 bytes.
				if (request.ByteRange != null)
				{
					r.Headers.Range = new RangeHeaderValue(request.ByteRange.From, request.ByteRange.To != -1L ? request.ByteRange.To : null);
				}
			});
		}

		public Task<LengthResponse> GetFileContentLengthAsync(GetFileContentLengthRequest request)
		{
			request.Validate();
			return InvokeApiAsync<LengthResponse>(GetApiUrl(SetterManager.StopVisitor(1460), new
			{
				FileId = request.VersionId ?? request.FileId
			}), HttpMethod.Get, okStatusCodes);
		}

		public Task<StreamResponse> GetFilePreviewAsync(GetFilePreviewRequest request)
		{
			request.Validate();
			return InvokeApiAsStreamAsync(GetApiUrl(SetterManager.StopVisitor(1540), new
			{
				FileId = request.VersionId ?? request.FileId
			}), HttpMethod.Get, okOrPartialContentStatusCodes, null, delegate(HttpRequestMessage r)
			{
				if (request.ByteRange != null)
				{
					r.Headers.Range = new RangeHeaderValue(request.ByteRange.From, request.ByteRange.To);
				}
			});
		}

		public Task<LengthResponse> GetFilePreviewLengthAsync(GetFilePreviewLengthRequest request)
		{
			request.Validate();
			return InvokeApiAsync<LengthResponse>(GetApiUrl(SetterManager.StopVisitor(1606), new
			{
				FileId = request.VersionId ?? request.FileId
			}), HttpMethod.Get, okStatusCodes);
		}

		public Task<StreamResponse> GetFileThumbnailAsync(GetFileThumbnailRequest request)
		{
			request.Validate();
			return InvokeApiAsStreamAsync(GetApiUrl(SetterManager.StopVisitor(1686), new
			{
				FileId = (request.VersionId ?? request.FileId),
				Page = request.Page,
				Size = request.Size
			}), HttpMethod.Get, okStatusCodes);
		}

		public Task<StreamResponse> GetFileTextAsync(GetFileTextRequest request)
		{
			request.Validate();
			return InvokeApiAsStreamAsync(GetApiUrl(SetterManager.StopVisitor(1804), new
			{
				FileId = request.VersionId ?? request.FileId
			}), HttpMethod.Get, okStatusCodes);
		}

		public Task<FileEntry> UploadFileAsync(UploadFileRequest request)
		{
			request.Validate();
			// A null FileId creates a new file under ParentId. Otherwise a new version of FileId
			// is uploaded, based on ParentVersionId.
			string url = ((request.FileId == null) ? GetApiUrl(SetterManager.StopVisitor(1864), new
			{
				ParentId = request.ParentId
			}) : GetApiUrl(SetterManager.StopVisitor(1914), new
			{
				FileId = request.FileId,
				ParentVersionId = request.ParentVersionId
			}));
			// The stream is the request body. The callback sets content headers, so r.Content must
			// already exist when it runs.
			return InvokeApiAsync<FileEntry>(url, HttpMethod.Post, createdStatusCodes, request.Stream, delegate(HttpRequestMessage r)
			{
				SetUploadHeaders(r, request.Name, request.Description, request.CreationTime, request.LastModifiedTime, request.LastAccessTime, request.StreamMd5, request.StreamLength);
			});
		}

		public Task<MultipartFileUploadSession> InitiateMultipartFileUploadAsync(InitiateMultipartFileUploadRequest request)
		{
			request.Validate();
			// Starts a multipart upload, either for a new file under ParentId or for a new version
			// of FileId. The parts are then sent with UploadFilePartAsync and finished with
			// CompleteMultipartFileUploadAsync, both addressed by VersionId.
			string url = ((request.FileId == null) ? GetApiUrl(SetterManager.StopVisitor(2028), new
			{
				ParentId = request.ParentId
			}) : GetApiUrl(SetterManager.StopVisitor(2098), new
			{
				FileId = request.FileId
			}));
			return InvokeApiAsync<MultipartFileUploadSession>(url, HttpMethod.Post, okStatusCodes, request);
		}

		public Task<UploadFilePartResult> UploadFilePartAsync(UploadFilePartRequest request)
		{
			request.Validate();
			// Each part is addressed by VersionId and PartNumber, so a part can be re-sent on its
			// own without touching the others.
			string url = GetApiUrl(SetterManager.StopVisitor(2164), new
			{
				VersionId = request.VersionId,
				PartNumber = request.PartNumber
			});
			return InvokeApiAsync<UploadFilePartResult>(url, HttpMethod.Put, okStatusCodes, request.Stream, delegate(HttpRequestMessage r)
			{
				// The MD5 header is set only when the caller supplies a hash. Content type and
				// length are always set.
				if (request.StreamMd5 != null)
				{
					r.Content.Headers.ContentMD5 = request.StreamMd5;
				}
				r.Content.Headers.ContentType = new MediaTypeHeaderValue(SetterManager.StopVisitor(2656));
				r.Content.Headers.ContentLength = request.StreamLength;
			});
		}

		public Task<FileEntry> CompleteMultipartFileUploadAsync(CompleteMultipartFileUploadRequest request)
		{
			request.Validate();
			return InvokeApiAsync<FileEntry>(GetApiUrl(SetterManager.StopVisitor(2284), new
			{
				VersionId = request.VersionId
			}), HttpMethod.Post, createdStatusCodes, request);
		}

		public Task<TwoStepFileUploadSession> InitiateTwoStepFileUploadAsync(InitiateTwoStepFileUploadRequest request)
		{
			request.Validate();
			string url = ((request.FileId == null) ? GetApiUrl(SetterManager.StopVisitor(2374), new
			{
				ParentId = request.ParentId
			}) : GetApiUrl(SetterManager.StopVisitor(2440), new
			{
				FileId = request.FileId,
				ParentVersionId = request.ParentVersionId
			}));
			// The first step of a two-step upload already carries the whole stream and metadata
			// headers. CompleteTwoStepFileUploadAsync then finalizes it by VersionId.
			return InvokeApiAsync<TwoStepFileUploadSession>(url, HttpMethod.Post, okStatusCodes, request.Stream, delegate(HttpRequestMessage r)
			{
				SetUploadHeaders(r, request.Name, request.Description, request.CreationTime, request.LastModifiedTime, request.LastAccessTime, request.StreamMd5, request.StreamLength);
			});
		}

		public Task<FileEntry> CompleteTwoStepFileUploadAsync(CompleteTwoStepFileUploadRequest request)
		{
			request.Validate();
			return InvokeApiAsync<FileEntry>(GetApiUrl(SetterManager.StopVisitor(2570), new
			{
				VersionId = request.VersionId
			}), HttpMethod.Post, createdStatusCodes, request);
		}

		public Task DeleteFileAsync(DeleteFileRequest request)
		{
			request.Validate();
			return InvokeApiAsync(GetApiUrl(SetterManager.StopVisitor(1316), new
			{
				FileId = request.FileId
			}), HttpMethod.Delete, okStatusCodes);
		}

		/// <summary>
		/// Applies the shared upload metadata: content type and length always, the MD5 when
		/// present, and each optional field only when it has a value.
		/// </summary>
		private static void SetUploadHeaders(HttpRequestMessage request, string name, string description, DateTime? creationTime, DateTime? lastModifiedTime, DateTime? lastAccessTime, byte[] md5, long length)
		{
			request.Content.Headers.ContentType = new MediaTypeHeaderValue(SetterManager.StopVisitor(2656));
			request.Content.Headers.ContentLength = length;
			if (md5 != null)
			{
				request.Content.Headers.ContentMD5 = md5;
			}
			if (!string.IsNullOrEmpty(name))
			{
				// Name and description are sent through ToBase64, not as raw header text.
				request.Headers.Add(SetterManager.StopVisitor(2708), name.ToBase64());
			}
			if (!string.IsNullOrEmpty(description))
			{
				request.Headers.Add(SetterManager.StopVisitor(2730), description.ToBase64());
			}
			// A null time and DateTime.MinValue are both treated as "not given", so no header is
			// added for either.
			if (creationTime.HasValue && creationTime != DateTime.MinValue)
			{
				request.Headers.Add(SetterManager.StopVisitor(2766), creationTime.Value.ToRfc8601());
			}
			if (lastModifiedTime.HasValue && lastModifiedTime != DateTime.MinValue)
			{
				request.Headers.Add(SetterManager.StopVisitor(2804), lastModifiedTime.Value.ToRfc8601());
			}
			if (lastAccessTime.HasValue && lastAccessTime != DateTime.MinValue)
			{
				request.Headers.Add(SetterManager.StopVisitor(2850), lastAccessTime.Value.ToRfc8601());
			}
		}

		/// <summary>
		/// Adds one header that lists the calling process names. Null, empty and whitespace-only
		/// names are dropped first, and if none remain, no header is added.
		/// </summary>
		private static void AddDriveProcessNamesHeader(HttpRequestMessage request, string[] processNames)
		{
			if (processNames != null)
			{
				// For example, { "a", " ", null, "b" } becomes { "a", "b" }, which is joined with
				// the separator and then base64-encoded.
				string[] names = processNames.Where((string n) => !string.IsNullOrWhiteSpace(n)).ToArray();
				if (names.Any())
				{
					request.Headers.Add(SetterManager.StopVisitor(2892), string.Join(SetterManager.StopVisitor(2940), names).ToBase64());
				}
			}
		}

		public Task LogDebugMessageAsync(LogDebugMessageRequest request)
		{
			request.Validate();
			return InvokeApiAsync(GetApiUrl(SetterManager.StopVisitor(2946)), HttpMethod.Post, okStatusCodes, request);
		}

		public Task UploadDriveLogAsync(UploadDriveLogRequest request)
		{
			request.Validate();
			string url = GetApiUrl(SetterManager.StopVisitor(2966), new
			{
				DriveLogId = request.DriveLogId
			});
			return InvokeApiAsync(url, HttpMethod.Put, okStatusCodes, request.Stream, delegate(HttpRequestMessage r)
			{
				r.Content.Headers.ContentType = new MediaTypeHeaderValue(SetterManager.StopVisitor(2656));
				r.Content.Headers.ContentLength = request.StreamLength;
				// Contact details go out only along with a problem description, and the contact
				// name only when an email is also given. Each value is turned into UTF-8 and then
				// base64.
				if (!string.IsNullOrEmpty(request.ProblemDescription))
				{
					r.Headers.Add(SetterManager.StopVisitor(3836), request.ProblemDescription.ToUtf8().ToBase64());
					if (!string.IsNullOrEmpty(request.ContactEmail))
					{
						r.Headers.Add(SetterManager.StopVisitor(3896), request.ContactEmail.ToUtf8().ToBase64());
						r.Headers.Add(SetterManager.StopVisitor(3944), request.ContactName.ToUtf8().ToBase64());
					}
				}
			});
		}

		public Task<DriveUpdateInfo> GetLatestDriveReleaseAsync(GetLatestDriveReleaseRequest request)
		{
			return InvokeApiAsync<DriveUpdateInfo>(GetApiUrl(SetterManager.StopVisitor(3016), new
			{
				Language = request.Language,
				Platform = request.Platform
			}), HttpMethod.Get, okStatusCodes);
		}

		public Task<DriveConfiguration> GetDriveConfigurationAsync()
		{
			return InvokeApiAsync<DriveConfiguration>(GetApiUrl(SetterManager.StopVisitor(3142)), HttpMethod.Get, okStatusCodes);
		}

		public Task<StreamResponse> GetDriveSetupAsync(GetDriveSetupRequest request)
		{
			request.Validate();
			return InvokeApiAsStreamAsync(GetApiUrl(SetterManager.StopVisitor(3184), new
			{
				Revision = request.Revision,
				Language = request.Language,
				Platform = request.Platform
			}), HttpMethod.Get, okOrPartialContentStatusCodes, null, delegate(HttpRequestMessage r)
			{
				if (request.ByteRange != null)
				{
					// Same open-ended range rule as GetFileContentAsync: a To of -1 leaves the end
					// of the range unset.
					r.Headers.Range = new RangeHeaderValue(request.ByteRange.From, request.ByteRange.To != -1L ? request.ByteRange.To : null);
				}
			});
		}

		public Task<SearchFilesResponse> SearchFilesAsync(SearchFilesRequest request)
		{
			request.Validate();
			// Builds the query by hand. The keyword is always appended, URL-encoded so that spaces
			// and reserved characters survive.
			string url = GetApiUrl(SetterManager.StopVisitor(3318));
			url = url + SetterManager.StopVisitor(3346) + WebUtility.UrlEncode(request.Keyword);
			// Enum options left at 0 are omitted, so the server default applies. Other values are
			// sent as lower-case enum names.
			if (request.FolderScope != 0)
			{
				url = url + SetterManager.StopVisitor(3368) + request.FolderScope.ToString().ToLowerInvariant();
			}
			if (request.Scope != 0)
			{
				url = url + SetterManager.StopVisitor(3398) + request.Scope.ToString().ToLowerInvariant();
			}
			if (request.SortType != 0)
			{
				url = url + SetterManager.StopVisitor(3416) + request.SortType.ToString().ToLowerInvariant();
			}
			if (request.SortOrder != 0)
			{
				url = url + SetterManager.StopVisitor(3432) + request.SortOrder.ToString().ToLowerInvariant();
			}
			// Paging values are added only when set. For example, Skip 20 and Take 10 append both
			// numbers, while a null Skip leaves that parameter out.
			if (request.Skip.HasValue)
			{
				url = url + SetterManager.StopVisitor(3458) + request.Skip.Value;
			}
			if (request.Take.HasValue)
			{
				url = url + SetterManager.StopVisitor(3474) + request.Take.Value;
			}
			return InvokeApiAsync<SearchFilesResponse>(url, HttpMethod.Get, okStatusCodes);
		}

		public Task<FileEditSession[]> SetFileEditSessionAsync(SetFileEditSessionRequest request)
		{
			request.Validate();
			// The Action enum becomes a lower-case URL segment, and the request is also sent as
			// the PUT body.
			return InvokeApiAsync<FileEditSession[]>(GetApiUrl(SetterManager.StopVisitor(3490), new
			{
				FileId = request.FileId,
				Action = request.Action.ToString().ToLowerInvariant()
			}), HttpMethod.Put, okStatusCodes, request, delegate(HttpRequestMessage r)
			{
				AddDriveProcessNamesHeader(r, request.DriveProcessNames);
			});
		}

		public Task SynchronizeAdStateAsync(SynchronizeAdStateRequest request)
		{
			request.Validate();
			string url = GetApiUrl(SetterManager.StopVisitor(3562), new
			{
				AdStatePackageId = request.AdStatePackageId
			});
			// Sends the raw package stream with the same content headers as a file part: the MD5
			// when supplied, plus type and length.
			return InvokeApiAsync(url, HttpMethod.Put, okStatusCodes, request.Stream, delegate(HttpRequestMessage r)
			{
				if (request.StreamMd5 != null)
				{
					r.Content.Headers.ContentMD5 = request.StreamMd5;
				}
				r.Content.Headers.ContentType = new MediaTypeHeaderValue(SetterManager.StopVisitor(2656));
				r.Content.Headers.ContentLength = request.StreamLength;
			});
		}

		public Task<WebUrlsInfo> GetWebUrlsAsync(GetWebUrlsRequest request)
		{
			return InvokeApiAsync<WebUrlsInfo>(GetApiUrl(SetterManager.StopVisitor(3618)), HttpMethod.Get, okStatusCodes);
		}

		public Task<ShareLinkUrlInfo> CreateShareLinkUrlAsync(CreateShareLinkUrlRequest request)
		{
			request.Validate();
			return InvokeApiAsync<ShareLinkUrlInfo>(GetApiUrl(SetterManager.StopVisitor(3638)), HttpMethod.Post, okStatusCodes, request);
		}

		/// <summary>
		/// Posts a raw string body and returns the response as UTF-8 text, without any JSON
		/// parsing. The stream response is disposed once the text has been read.
		/// </summary>
		public async Task<string> RPCAsync(string body)
		{
			using (StreamResponse response = await InvokeApiAsStreamAsync(GetApiUrl(SetterManager.StopVisitor(3990)), HttpMethod.Post, okStatusCodes, body).ConfigureAwait(continueOnCapturedContext: false))
			{
				return await response.Stream.ReadAsStringAsync(Encoding.UTF8).ConfigureAwait(continueOnCapturedContext: false);
			}
		}

		public FolderEntry SetFolderAccess(string folderId, FolderAccess access)
		{
			return null;
		}

		public FolderEntry SetFolderAccessForNewFolders(string folderId, FolderAccess access)
		{
			return null;
		}

		public FolderEntry CreateFolderWithType(CreateFolderRequest request, FolderType type)
		{
			return null;
		}

		public BazaFileInfo GetBazaFileInfo(string fileId)
		{
			return null;
		}

		public void ClearETags()
		{
		}
	}
}
