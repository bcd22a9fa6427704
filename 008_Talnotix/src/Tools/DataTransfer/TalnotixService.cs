/*
 * Wraps a remote core API client for a data transfer tool. LoginAsync swaps application keys and a
 * login ID and password for a session key and stores session credentials; LoginSso stores saved
 * session keys instead. Operations reach the API through GetCore, which caches one client per
 * cancellation token under _syncRoot. Most operations run inside RetryAsync, which retries some
 * failures and can log in again through Relogin. UploadFileAsync sends a file of at most _partSize
 * bytes in one request, and a larger file as numbered parts followed by a completion call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Talnotix.Common.ApiProfile.Model;
using Talnotix.Common.Extensions;
using Talnotix.Common.IO;
using Talnotix.Common.Log;
using Talnotix.Common.WebApi.Client;
using Talnotix.Core.Client;
using Talnotix.Core.Contracts;
using Talnotix.Core.Contracts.Exceptions;
using Talnotix.Core.Contracts.Model.Drive;
using Talnotix.Core.Contracts.Model.Io;
using Talnotix.Core.Contracts.Requests.Io;
using Talnotix.Core.Contracts.Requests.Login;
using Talnotix.Database;
using Talnotix.Drive.UI.Contracts.Model;
using Talnotix.Tools.DataTransfer;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Pools;

namespace Talnotix.Tools.DataTransfer
{
	internal class TalnotixService : ITalnotixService
	{
		private static readonly ILog _log;
		private ApiCredentials _credentials;
		private DriveProfile _profile;
		private LoginCredentials _loginCredentials;
		private ProxyCredentials _proxyCredentials;
		/// <summary>
		/// Minimum time between two automatic logins; the static constructor sets it to one minute.
		/// </summary>
		private static readonly TimeSpan _reloginInterval;
		/// <summary>
		/// Started in the constructor, so a Relogin within the first minute after construction does
		/// nothing.
		/// </summary>
		private readonly Stopwatch _reloginStopwatch;
		/// <summary>
		/// Both the largest file sent in one request and the size of each part in a multipart
		/// upload.
		/// </summary>
		private readonly int _partSize;
		private ICore _core;
		/// <summary>
		/// The token _core was built with; GetCore compares it to decide whether to reuse _core,
		/// and RetryAsync uses it for its back-off delay.
		/// </summary>
		private CancellationToken _coreCancellationToken;
		private readonly object _syncRoot;

		static TalnotixService()
		{
			ConfigConfiguration.ResetBroadcaster();
			_log = Logger.Get();
			_reloginInterval = TimeSpan.FromMinutes(1);
		}

		public TalnotixService(int partSize)
		{
			ConfigConfiguration.ResetBroadcaster();
			_reloginStopwatch = new Stopwatch();
			_syncRoot = new object();
			_partSize = partSize;
			_reloginStopwatch.Start();
		}

		/// <summary>
		/// Called from RetryAsync when a request is rejected as unauthorized. It re-runs LoginAsync
		/// with the stored profile and credentials and blocks on it while holding the lock. An
		/// exception from LoginAsync comes out of Wait wrapped in an AggregateException and leaves
		/// RetryAsync, because Relogin is called outside its try block.
		/// </summary>
		private void Relogin()
		{
			lock (_syncRoot)
			{
				// Throttle: if a second unauthorized failure arrives 30 seconds after the last
				// relogin, this returns at once, and the caller simply retries with the current
				// credentials.
				if (_reloginStopwatch.Elapsed <= _reloginInterval)
					return;

				// The stopwatch restarts before the login attempt, so a login that fails still
				// blocks another attempt for a full interval.
				_reloginStopwatch.Restart();
				// Clearing the stored token and core means that the next GetCore builds a new core
				// from the refreshed credentials, whatever token its caller passes.
				_coreCancellationToken = default(CancellationToken);
				_core = null;
				_log.Info(DescriptorConfiguration.SelectConsumer(13304));
				LoginAsync(_profile, _loginCredentials, _proxyCredentials).Wait();
			}
		}

		/// <summary>
		/// Callers passing the same token share one cached client. A different token, or no cached
		/// client, disposes the old one and builds a new client from the current _credentials.
		/// </summary>
		private ICore GetCore(CancellationToken cancellationToken)
		{
			lock (_syncRoot)
			{
				if (!Equals(_coreCancellationToken, cancellationToken) || _core == null)
				{
					(_core as IDisposable)?.Dispose();
					_coreCancellationToken = cancellationToken;
					_core = CoreClientFactory.Create(_credentials, cancellationToken);
				}

				return _core;
			}
		}

		/// <summary>
		/// Pings the endpoint with empty keys and a five-second timeout. It returns false only when
		/// the ping succeeds. A communication failure returns true silently; any other error,
		/// including the timeout's cancellation, is logged as a warning and also returns true.
		/// </summary>
		private static async Task<bool> IsEndpointUnreachableAsync(string endpointUrl, ProxyCredentials proxyCredentials)
		{
			try
			{
				_log.Info(DescriptorConfiguration.SelectConsumer(19338) + endpointUrl + DescriptorConfiguration.SelectConsumer(2444));

				using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
				using (var coreClient = CoreClientFactory.Create(CreateCredentials(string.Empty, string.Empty, endpointUrl, proxyCredentials), cancellationTokenSource.Token))
				    await coreClient.PingAsync().ConfigureAwait(false);

				return false;
			}
			catch (Exception ex) when (ex is ApiCommunicationException)
			{
				return true;
			}
			catch (Exception ex)
			{
				_log.Warn(ex.ToStringWithoutStackTrace(DescriptorConfiguration.SelectConsumer(19434)));
			}

			return true;
		}

		/// <summary>
		/// Does not set _profile or the login credentials, so after LoginSso alone the unauthorized
		/// branch of RetryAsync never logs in again. The saved session endpoint is preferred over
		/// the profile's endpoint.
		/// </summary>
		public void LoginSso(DriveProfile profile, LoginCredentials loginCredentials, ProxyCredentials proxyCredentials)
		{
			_credentials = CreateCredentials(loginCredentials.LastSessionAccessKeyId, loginCredentials.LastSessionSecretAccessKey,
				loginCredentials.LastSessionCoreApiEndpointUrl ?? profile.CoreApiEndpointUrl, proxyCredentials);
		}

		/// <summary>
		/// Throws at once if the endpoint ping fails. The stored profile, credentials and session
		/// credentials change only after a session key is obtained, so a failed login leaves the
		/// previous state as it was.
		/// </summary>
		public async Task LoginAsync(DriveProfile profile, LoginCredentials loginCredentials, ProxyCredentials proxyCredentials)
		{
			if (await IsEndpointUnreachableAsync(profile.CoreApiEndpointUrl, proxyCredentials).ConfigureAwait(false))
				throw new ApiCommunicationException(DescriptorConfiguration.SelectConsumer(19534));

			var credentials = CreateCredentials(profile.ApplicationAccessKeyId, profile.ApplicationSecretAccessKey,
				profile.CoreApiEndpointUrl, proxyCredentials);

			using (var coreClient = CoreClientFactory.Create(credentials))
			{
				var sessionKey = await coreClient.CreateSessionKeyAsync(new CreateSessionKeyRequest
				{
					DeviceName = Environment.MachineName,
					LoginId = loginCredentials.LoginId,
					Password = loginCredentials.Password
				}).ConfigureAwait(false);

				_log.Info(DescriptorConfiguration.SelectConsumer(19690) + sessionKey.AccessKeyId + DescriptorConfiguration.SelectConsumer(11096));
				_profile = profile;
				_loginCredentials = loginCredentials;
				_proxyCredentials = proxyCredentials;
				// The session may name its own endpoint; without one, the profile's endpoint is
				// kept.
				_credentials = CreateCredentials(sessionKey.AccessKeyId, sessionKey.SecretAccessKey,
					sessionKey.CoreApiEndpointUrl ?? credentials.EndpointUrl, proxyCredentials);
			}
		}

		/// <summary>
		/// Proxy URL, user name and password are passed only when UseProxy is true; a null or false
		/// value gives null for all three.
		/// </summary>
		private static ApiCredentials CreateCredentials(string accessKeyId, string secretAccessKey, string endpointUrl, ProxyCredentials proxyCredentials)
		{
			var num = (proxyCredentials.UseProxy.GetValueOrDefault() == true && proxyCredentials.UseProxy.HasValue) ? true : false;
			return new ApiCredentials(endpointUrl, accessKeyId, secretAccessKey, num ? proxyCredentials.ProxyUrl : null,
				num ? proxyCredentials.ProxyUserName : null, num ? proxyCredentials.ProxyPassword : null, App.UserAgent);
		}

		/// <summary>
		/// retries starts at 3 and drops before each attempt, so attempts one to four leave it at
		/// 2, 1, 0 and -1, allowing at most four attempts. Exceptions are rethrown through
		/// ExceptionDispatchInfo so the original stack trace is kept.
		/// </summary>
		private async Task<T> RetryAsync<T>(Func<Task<T>> functionAsync)
		{
			var retries = 3;
			while (true)
			{
				Exception exception;
				try
				{
					retries--;
					return await functionAsync().ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					exception = ex;
				}

				var message = DescriptorConfiguration.SelectConsumer(19796) + exception.GetType().FullName + DescriptorConfiguration.SelectConsumer(15180) + exception.Message;
				// Expected failures are logged as warnings, cancellations are not logged, and
				// everything else is logged as an error, even when it is about to be rethrown.
				if (exception is NameConflictCoreException || exception is UnauthorizedAccessCoreException || exception is ApiCommunicationException)
				{
					_log.Warn(message);
				}
				else if (!(exception is OperationCanceledException))
				{
					_log.Error(message);
				}

				// This check comes before the error is classified, so the fourth failure of any
				// kind is rethrown.
				if (retries < 0)
					ExceptionDispatchInfo.Capture(exception).Throw();

				// Server and communication errors are retried at once, with no delay.
				if (exception is ApiServerException || exception is ApiCommunicationException)
					continue;

				if (exception is TooManyRequestsCoreException)
				{
					// The delay uses the token of the most recently built client. If that token is
					// cancelled, the delay throws and the exception leaves this method.
					await Task.Delay(TimeSpan.FromSeconds(1), _coreCancellationToken).ConfigureAwait(false);
					continue;
				}

				// Automatic relogin happens only for a password login that LoginAsync has stored,
				// and never for an SSO profile.
				if (exception is UnauthorizedAccessCoreException && _profile != null &&
					!(_profile.SsoLogin.GetValueOrDefault() == true && _profile.SsoLogin.HasValue) &&
					_loginCredentials != null && _proxyCredentials != null)
				{
					Relogin();
					continue;
				}

				// Any other exception, such as a name conflict or a cancellation, ends the loop on
				// its first occurrence.
				ExceptionDispatchInfo.Capture(exception).Throw();
			}
		}

		private async Task<DriveConfiguration> GetDriveConfigurationCoreAsync()
		{
			// Builds a fresh client with no cancellation token instead of the cached one, so it
			// does not replace the client GetCore holds.
			using (var coreClient = CoreClientFactory.Create(_credentials))
				return await coreClient.GetDriveConfigurationAsync().ConfigureAwait(false);
		}

		public async Task<DriveConfiguration> GetDriveConfigurationAsync()
		{
			return await RetryAsync<DriveConfiguration>(GetDriveConfigurationCoreAsync).ConfigureAwait(false);
		}

		public async Task<EnumerationResponse> EnumerateFileSystemEntriesAsync(EnumerateFileSystemEntriesRequest request, CancellationToken cancellationToken)
		{
			return await RetryAsync(async () => (await GetCore(cancellationToken)
				.EnumerateFileSystemEntriesAsync(request).ConfigureAwait(false))).ConfigureAwait(false);
		}

		public async Task<FolderEntry> CreateFolderAsync(CreateFolderRequest request, CancellationToken cancellationToken)
		{
			return await RetryAsync(async () => await GetCore(cancellationToken).CreateFolderAsync(request).ConfigureAwait(false))
				.ConfigureAwait(false);
		}

		public async Task<FolderEntry> GetFolderInfoAsync(GetFolderInfoRequest request, CancellationToken cancellationToken)
		{
			return await RetryAsync(async () => await GetCore(cancellationToken).GetFolderInfoAsync(request).ConfigureAwait(false))
				.ConfigureAwait(false);
		}

		public async Task<FileEntry> GetFileInfoAsync(GetFileInfoRequest request, CancellationToken cancellationToken)
		{
			return await RetryAsync(async () => await GetCore(cancellationToken).GetFileInfoAsync(request).ConfigureAwait(false))
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Has no retry of its own; UploadFileAsync wraps it so that the buffered stream can be
		/// rewound for each attempt.
		/// </summary>
		private async Task<FileEntry> UploadSingleFileAsync(UploadFileRequest request, CancellationToken cancellationToken)
		{
			return await GetCore(cancellationToken).UploadFileAsync(request).ConfigureAwait(false);
		}

		private async Task<MultipartFileUploadSession> InitiateMultipartUploadAsync(InitiateMultipartFileUploadRequest request,
			CancellationToken cancellationToken)
		{
			return await RetryAsync<MultipartFileUploadSession>(async () =>
				await GetCore(cancellationToken).InitiateMultipartFileUploadAsync(request).ConfigureAwait(false)).ConfigureAwait(false);
		}

		/// <summary>
		/// Like UploadSingleFileAsync, this is retried by its caller, which rewinds the part
		/// buffer.
		/// </summary>
		private async Task<UploadFilePartResult> UploadPartAsync(UploadFilePartRequest request, CancellationToken cancellationToken)
		{
			return await GetCore(cancellationToken).UploadFilePartAsync(request).ConfigureAwait(false);
		}

		private async Task<FileEntry> CompleteMultipartUploadAsync(CompleteMultipartFileUploadRequest request, CancellationToken cancellationToken)
		{
			return await RetryAsync(async () => await GetCore(cancellationToken).CompleteMultipartFileUploadAsync(request).ConfigureAwait(false))
				.ConfigureAwait(false);
		}

		public async Task<FileEntry> UploadFileAsync(string parentId, IFileInfo fileInfo, Func<MonitoringStreamStatus, bool> monitoringFunc, string fileId,
			string parentVersionId, int maximumBandwidthKbps, CancellationToken cancellationToken)
		{
			// A zero-length file also takes this single-request path.
			if (fileInfo.Length <= _partSize)
			{
				using (var sourceStream = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
				using (var digestStream = new DigestStream(sourceStream, DigestStreamType.Md5, true))
				using (var memoryStream = MemoryStreamFactory.Create(DescriptorConfiguration.SelectConsumer(19830)))
				{
					// The whole file is buffered once, so its MD5 is known before sending and
					// retries can resend from memory instead of reopening the file.
					await digestStream.CopyToAsync(memoryStream, (Action)null, cancellationToken).ConfigureAwait(false);
					var streamMd5 = digestStream.HashBytes;
					return await RetryAsync(async () =>
					{
						// Rewinding is needed because a failed attempt may already have read part
						// of the buffer.
						memoryStream.Position = 0;
						using (var throttledStream = new ThrottledStream(memoryStream, maximumBandwidthKbps, memoryStream.Length, true, true))
						using (var monitoringStream = new MonitoringStream(throttledStream, monitoringFunc, new UploadProgressState(), true))
						{
							return await UploadSingleFileAsync(new UploadFileRequest
							{
								CreationTime = fileInfo.CreationTimeUtc,
								LastAccessTime = fileInfo.LastAccessTimeUtc,
								LastModifiedTime = fileInfo.LastWriteTimeUtc,
								Name = fileInfo.Name,
								ParentId = parentId,
								StreamLength = memoryStream.Length,
								Stream = monitoringStream,
								StreamMd5 = streamMd5,
								ParentVersionId = parentVersionId,
								FileId = fileId
							}, cancellationToken).ConfigureAwait(false);
						}
					}).ConfigureAwait(false);
				}
			}
			// Larger files go through a multipart session. The session's VersionId ties the parts
			// to the completion call that follows.
			var multipartFileUploadSession = await InitiateMultipartUploadAsync(new InitiateMultipartFileUploadRequest
			{
				CreationTime = fileInfo.CreationTimeUtc,
				LastAccessTime = fileInfo.LastAccessTimeUtc,
				LastModifiedTime = fileInfo.LastWriteTimeUtc,
				Name = fileInfo.Name,
				ParentId = parentId,
				FileSize = fileInfo.Length,
				PartSize = _partSize,
				ParentVersionId = parentVersionId,
				FileId = fileId
			}, cancellationToken).ConfigureAwait(false);
			var partResults = new List<UploadFilePartResult>();
			var monitoringState = new UploadProgressState();
			var num = 1;
			using (var sourceStream = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// Example: with a part size of 100 and a 250-byte file, the parts start at 0, 100
				// and 200, have lengths 100, 100 and 50, and are numbered 1, 2 and 3.
				for (var offset = 0L; offset < fileInfo.Length; offset += _partSize)
				{
					var partOffset = offset;
					// The source position is set explicitly to each part's offset before its slice
					// is read.
					sourceStream.Position = partOffset;
					var partLength = Math.Min((long)_partSize, fileInfo.Length - partOffset);
					using (var partialStream = new PartialStream(sourceStream, partLength, true))
					using (var digestStream = new DigestStream(partialStream, DigestStreamType.Md5, true))
					{
						using (var memoryStream2 = MemoryStreamFactory.Create(DescriptorConfiguration.SelectConsumer(19888)))
						{
							digestStream.CopyTo(memoryStream2);
							var partMd5 = digestStream.HashBytes;
							// The part number is taken outside the retry, so every attempt for one
							// part sends the same number.
							var partNumber = num++;
							await RetryAsync(async () =>
							{
								memoryStream2.Position = 0;
								// The shared progress state is set to the part's file offset on
								// every attempt, including retries.
								monitoringState.SetOffset(partOffset);
								using (var throttledStream = new ThrottledStream(memoryStream2, maximumBandwidthKbps, memoryStream2.Length, true, true))
								using (var monitoringStream = new MonitoringStream(throttledStream, monitoringFunc, monitoringState, true))
								{
									// A result is added only after a successful upload. Because
									// parts are sent one after another, the list stays in
									// part-number order.
									partResults.Add(await UploadPartAsync(new UploadFilePartRequest
									{
										VersionId = multipartFileUploadSession.VersionId,
										PartNumber = partNumber,
										Stream = monitoringStream,
										StreamLength = memoryStream2.Length,
										StreamMd5 = partMd5
									}, cancellationToken).ConfigureAwait(false));
								}
								// The value has no meaning; RetryAsync only needs a result type.
								return true;
							}).ConfigureAwait(false);
						}
					}
				}
			}
			// Completion is retried on its own and is given every part result collected above.
			return await CompleteMultipartUploadAsync(new CompleteMultipartFileUploadRequest
			{
				PartResults = partResults.ToArray(),
				VersionId = multipartFileUploadSession.VersionId
			}, cancellationToken).ConfigureAwait(false);
		}
	}
}
