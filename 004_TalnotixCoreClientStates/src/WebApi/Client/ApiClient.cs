using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talnotix.Common.Utilities;
using Talnotix.Core.Contracts.Exceptions;

namespace Talnotix.Common.WebApi.Client
{
    /// <summary>
    /// Base of the REST clients: builds the addresses, sends the bodies, signs the requests with the access keys and
    /// turns the answers into results or exceptions.
    /// </summary>
    /// <remarks>
    /// A request is signed with the header <c>Authorization: TLX {AccessKeyId}:{signature}</c>, the signature being the
    /// Base64 HMAC-SHA256, keyed with the secret access key, of "{METHOD}\n{path and query}\n{Date header}". Without
    /// an access key id nothing is signed. One HTTP client is shared per proxy, so disposing a client never cuts off
    /// its requests in flight.
    /// </remarks>
    public abstract class ApiClient : IDisposable
    {
        public const string AuthorizationScheme = "TLX";

        private static readonly ConcurrentDictionary<string, HttpClient> s_HttpClients = new ConcurrentDictionary<string, HttpClient>();

        protected ApiClient()
        {
        }

        public ApiCredentials Credentials { get; internal set; }

        public CancellationToken CancellationToken { get; internal set; }

        protected virtual JsonSerializerSettings JsonSettings => JsonHelper.RestSettings;

        /// <summary>
        /// The signature of a request, as the server checks it.
        /// </summary>
        public static string ComputeSignature(string secretAccessKey, string method, string pathAndQuery, string date)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretAccessKey ?? string.Empty)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(method + "\n" + pathAndQuery + "\n" + date)));
        }

        /// <summary>
        /// The endpoint address followed by the template; each {Name} placeholder takes the route value of that name,
        /// the other route values are appended as query parameters. An absolute template is taken as it is.
        /// </summary>
        protected string GetApiUrl(string template, object routeValues = null)
        {
            var url = Uri.IsWellFormedUriString(template, UriKind.Absolute)
                ? template
                : Credentials.EndpointUrl.TrimEnd('/') + "/" + template.TrimStart('/');
            if (routeValues == null)
                return url;

            var query = new StringBuilder();
            foreach (var property in routeValues.GetType().GetProperties())
            {
                var value = property.GetValue(routeValues);
                var text = value == null ? string.Empty : Uri.EscapeDataString(Convert.ToString(value, CultureInfo.InvariantCulture));
                var placeholder = "{" + property.Name + "}";
                if (url.IndexOf(placeholder, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    url = url.Replace(placeholder, text, StringComparison.OrdinalIgnoreCase);
                }
                else if (value != null)
                {
                    query.Append(query.Length == 0 && url.IndexOf('?') < 0 ? '?' : '&').Append(property.Name).Append('=').Append(text);
                }
            }
            return url + query;
        }

        protected async Task InvokeApiAsync(string url, HttpMethod method, HttpStatusCode[] okStatusCodes, object body = null,
            Action<HttpRequestMessage> configureRequest = null)
        {
            using (await SendAsync(url, method, okStatusCodes, body, configureRequest, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false))
            {
            }
        }

        protected async Task<T> InvokeApiAsync<T>(string url, HttpMethod method, HttpStatusCode[] okStatusCodes, object body = null,
            Action<HttpRequestMessage> configureRequest = null)
        {
            using (var response = await SendAsync(url, method, okStatusCodes, body, configureRequest, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync(CancellationToken).ConfigureAwait(false);
                return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text, JsonSettings);
            }
        }

        protected async Task<StreamResponse> InvokeApiAsStreamAsync(string url, HttpMethod method, HttpStatusCode[] okStatusCodes, object body = null,
            Action<HttpRequestMessage> configureRequest = null, Action<HttpResponseMessage> inspectResponse = null)
        {
            var response = await SendAsync(url, method, okStatusCodes, body, configureRequest, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            try
            {
                inspectResponse?.Invoke(response);
                return new StreamResponse(response, await response.Content.ReadAsStreamAsync(CancellationToken).ConfigureAwait(false));
            }
            catch
            {
                response.Dispose();
                throw;
            }
        }

        private async Task<HttpResponseMessage> SendAsync(string url, HttpMethod method, HttpStatusCode[] okStatusCodes, object body,
            Action<HttpRequestMessage> configureRequest, HttpCompletionOption completionOption)
        {
            HttpResponseMessage response;
            using (var request = new HttpRequestMessage(method, url))
            {
                if (body is Stream stream)
                    request.Content = new StreamContent(stream);
                else if (body is string text)
                    request.Content = new StringContent(text, Encoding.UTF8);
                else if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
                configureRequest?.Invoke(request);

                if (!string.IsNullOrEmpty(Credentials.UserAgent))
                    request.Headers.TryAddWithoutValidation("User-Agent", Credentials.UserAgent);
                request.Headers.Date = DateTimeOffset.UtcNow;
                if (!string.IsNullOrEmpty(Credentials.AccessKeyId))
                {
                    var signature = ComputeSignature(Credentials.SecretAccessKey, method.Method, request.RequestUri.PathAndQuery,
                        request.Headers.Date.Value.ToString("r", CultureInfo.InvariantCulture));
                    request.Headers.TryAddWithoutValidation("Authorization", AuthorizationScheme + " " + Credentials.AccessKeyId + ":" + signature);
                }

                try
                {
                    response = await GetHttpClient().SendAsync(request, completionOption, CancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (CancellationToken.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception e) when (e is HttpRequestException || e is IOException || e is OperationCanceledException)
                {
                    throw new ApiCommunicationException(e.Message, e);
                }
            }

            if (okStatusCodes.Contains(response.StatusCode))
                return response;

            using (response)
            {
                var status = (int)response.StatusCode;
                if (status >= 300 && status < 400 && response.Headers.Location != null)
                    throw new ApiRedirectException(new Uri(response.RequestMessage.RequestUri, response.Headers.Location).AbsoluteUri);
                throw await CreateErrorExceptionAsync(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The exception of an answer that is not one of the expected ones. An error body is
        /// <c>{"code": ..., "message": ...}</c>; a 409 whose code is "NameConflict" is a name conflict.
        /// </summary>
        private static async Task<Exception> CreateErrorExceptionAsync(HttpResponseMessage response)
        {
            string code = null;
            var message = response.ReasonPhrase;
            try
            {
                var error = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                code = (string)error["code"];
                message = (string)error["message"] ?? message;
            }
            catch (Exception e) when (e is JsonException || e is InvalidCastException)
            {
            }

            var status = (int)response.StatusCode;
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new UnauthorizedAccessCoreException(message, null);
                case HttpStatusCode.Forbidden:
                    return new AccessDeniedCoreException(message);
                case HttpStatusCode.Conflict:
                    return code == "NameConflict" ? new NameConflictCoreException(message) : new ConflictCoreException(message);
                case HttpStatusCode.TooManyRequests:
                    return new TooManyRequestsCoreException(message);
            }
            return status >= 500 ? new ApiServerException(message) : (Exception)new CoreException(message);
        }

        private HttpClient GetHttpClient()
        {
            var proxy = Credentials.ProxyUrl;
            var key = proxy == null ? string.Empty : proxy + "\n" + Credentials.ProxyUserName + "\n" + Credentials.ProxyPassword;
            return s_HttpClients.GetOrAdd(key, _ =>
            {
                var handler = new SocketsHttpHandler { AllowAutoRedirect = false, UseProxy = proxy != null };
                if (proxy != null)
                {
                    handler.Proxy = new WebProxy(proxy)
                    {
                        Credentials = string.IsNullOrEmpty(Credentials.ProxyUserName) ? null : new NetworkCredential(Credentials.ProxyUserName, Credentials.ProxyPassword)
                    };
                }
                return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
