/*
 * Sends JSON, stream and multipart requests to paths under a base URL and turns replies into typed
 * results or HttpException. Protected helpers choose an HTTP method and a reading mode, then
 * funnel into DoSend. DoSend builds a fresh HttpClient for each request, lets PrepareRequest
 * adjust the message and buffers the reply. DeserializeResponse maps 200 and 204 to values and
 * other statuses to exceptions, while EmptySend only checks the status. Subclasses customize
 * behaviour through the virtual handler, client and request hooks; Timeout and ProxyUrl are read
 * each time a client is built.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http.Headers;
using System.Net;


namespace Keysight.Client
{
    /// <summary>
    /// Routes every destination through the one configured proxy URL, and since IsBypassed returns
    /// false no host goes direct. The URL is parsed on each GetProxy call, so a malformed value
    /// fails when a request is sent, not when the proxy is constructed.
    /// </summary>
    internal class DebugProxy : IWebProxy
    {

        private string _proxyUrl;

        public ICredentials Credentials { get; set; }

        public DebugProxy(string proxyUrl)
        {
            _proxyUrl = proxyUrl;
        }

        public Uri GetProxy(Uri destination)
        {
            return new Uri(_proxyUrl);
        }

        public bool IsBypassed(Uri host)
        {
            return false;
        }
    }

    /// <summary>
    /// Carries the numeric HTTP status of the failed reply; for JSON parse failures the status is
    /// 200 and the cause is the parser's exception.
    /// </summary>
    public class HttpException : Exception
    {
        public int Status { get; set; }

        public HttpException(string message, int status) : base(message)
        {
            Status = status;
        }

        public HttpException(string message, Exception cause, int status) : base(message, cause)
        {
            Status = status;
        }
    }

    // Lightweight wrapper around the .NET HttpClient provided mainly as a place to specify a default timeout, etc
    public class KeysightHttpClient
    {
        private string _baseUrl;

        // Indicates whether the continuation tasks should be marshaled back onto the original context
        // Defaults to false
        public bool ContinueOnCapturedContext { get; set; }

        /// <summary>
        /// Set once by the constructor; when non-null, every client built gets a DebugProxy for it.
        /// </summary>
        protected string ProxyUrl { get; private set; }

        // Indicates the desired timeout value for the client.
        public TimeSpan? Timeout { get; set; }

        public string BaseUrl
        {
            get
            {
                return _baseUrl;
            }
            set
            {
                if (value.EndsWith("/"))
                {
                    _baseUrl = value.Substring(0, value.Length - 1);
                }
                else
                {
                    _baseUrl = value;
                }
            }
        }

        /// <summary>
        /// Joins with exactly one slash when each side has at most one at the seam: ("a/", "/b"),
        /// ("a", "/b"), ("a/", "b") and ("a", "b") all give "a/b".
        /// </summary>
        internal static string Join(string baseString, string suffix)
        {
            if (baseString.EndsWith("/"))
            {
                if (suffix.StartsWith("/"))
                {
                    return baseString + suffix.Substring(1);
                }
                else
                {
                    return baseString + suffix;
                }
            }
            else
            {
                if (suffix.StartsWith("/"))
                {
                    return baseString + suffix;
                }
                else
                {
                    return baseString + "/" + suffix;
                }
            }
        }

        public KeysightHttpClient(string baseUrl, string proxyUrl = null)
        {
            BaseUrl = baseUrl;
            ProxyUrl = proxyUrl;
            // Awaits in this class resume on any thread unless a caller sets this to true.
            ContinueOnCapturedContext = false;
        }

        /// <summary>
        /// Runs before Method, RequestUri and Content are set, so an override can add headers, but
        /// any values it sets for those three are overwritten.
        /// </summary>
        protected virtual void PrepareRequest(HttpRequestMessage requestMessage)
        {

        }

        private StringContent SerializeEntity(object entity)
        {
            return new StringContent(JsonConvert.SerializeObject(entity))
            {
                Headers =
                {
                    ContentType = { MediaType = "application/json" }
                }
            };
        }

        /// <summary>
        /// Hook for subclasses to configure the handler, for example its credentials, before
        /// CreateHttpClient adds the proxy.
        /// </summary>
        protected virtual HttpClientHandler CreateHttpClientHandler()
        {
            HttpClientHandler handler = new HttpClientHandler();

            return handler;
        }

        protected virtual HttpClient CreateHttpClient()
        {
            HttpClientHandler handler = CreateHttpClientHandler();
            // The proxy is assigned after the hook, so it replaces any proxy a subclass handler
            // set.
            if (ProxyUrl != null) {
                handler.Proxy = new DebugProxy(ProxyUrl);
            }
            HttpClient httpClient = new HttpClient(handler);
            // Without a Timeout the HttpClient default of 100 seconds applies.
            if (Timeout != null) {
                httpClient.Timeout = Timeout.Value;
            }
            return httpClient;
        }

        private async Task<HttpResponseMessage> DoSend(string path, HttpMethod method, CancellationToken? cancellationTokenNullable, HttpContent content)
        {
            // A null token means the request cannot be cancelled from outside.
            var cancellationToken = cancellationTokenNullable ?? CancellationToken.None;
            string fullUrl = string.Format("{0}/{1}", BaseUrl, path);
            // A new client, and with it a handler, is created for each request and disposed when
            // this method returns.
            using var httpClient = CreateHttpClient();
            var requestMessage = new HttpRequestMessage();
            PrepareRequest(requestMessage);
            requestMessage.Method = method;
            requestMessage.RequestUri = new Uri(fullUrl, UriKind.RelativeOrAbsolute);
            if (content != null)
            {
                requestMessage.Content = content;
            }
            // ResponseContentRead buffers the whole body before the task completes; callers depend
            // on this because the client is already disposed when they read the content.
            return await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
        }

        private async Task<T> DeserializeResponse<T>(HttpResponseMessage response)
        {
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(ContinueOnCapturedContext);
            var statusCode = response.StatusCode;
            // A 204, or a 200 with an empty body, yields default(T), which is null for reference
            // types and 0 for numbers, so callers must allow for that.
            if (statusCode == HttpStatusCode.NoContent || (statusCode == HttpStatusCode.OK && body.Length == 0))
            {
                return default(T);
            }
            else if (statusCode == HttpStatusCode.OK)
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(body);
                }
                catch (Exception ex)
                {
                    // Parse failures are rewrapped with the raw body in the message and status
                    // 200.
                    throw new HttpException("Could not deserialize the response body.  Actual response:\n" + body, ex, (int)statusCode);
                }
            }
            else if (statusCode == HttpStatusCode.Forbidden)
            {
                throw new HttpException("You are not allowed to perform that operation", (int)statusCode);
            }
            else
            {
                // Every other status, including other 2xx codes such as 201, throws with the
                // status name and the raw body.
                throw new HttpException("Error received from the server(" + statusCode + "): " + body, (int)statusCode);
            }
        }

        private async Task<T> BasicSend<T>(string path, HttpMethod method, CancellationToken? cancellationToken, object entity)
        {
            // A null entity sends no body, otherwise the entity is serialized to JSON; the
            // response is disposed after its body has been read.
            using var response = await DoSend(path, method, cancellationToken, entity == null ? null : SerializeEntity(entity)).ConfigureAwait(ContinueOnCapturedContext);
            return await DeserializeResponse<T>(response).ConfigureAwait(ContinueOnCapturedContext);
        }

        private async Task EmptySend(string path, HttpMethod method, CancellationToken? cancellationToken, object entity)
        {
            using var response = await DoSend(path, method, cancellationToken, entity == null ? null : SerializeEntity(entity)).ConfigureAwait(ContinueOnCapturedContext);
            // The body is read only so it can go into error messages; 200 and 204 both succeed
            // whatever they contain.
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(ContinueOnCapturedContext);
            var statusCode = response.StatusCode;
            if (statusCode == HttpStatusCode.NoContent || statusCode == HttpStatusCode.OK)
            {
                return;
            }
            else if (statusCode == HttpStatusCode.Forbidden)
            {
                throw new HttpException("You are not allowed to perform that operation", (int)statusCode);
            }
            else
            {
                throw new HttpException("Error received from the server(" + statusCode + "): " + body, (int)statusCode);
            }
        }

        private async Task<T> StreamSend<T>(string path, HttpMethod method, CancellationToken? cancellationTokenNullable, Stream stream)
        {
            // The stream becomes the body as is, with no content type header set.
            using var response = await DoSend(path, method, cancellationTokenNullable, new StreamContent(stream)).ConfigureAwait(ContinueOnCapturedContext);
            return await DeserializeResponse<T>(response).ConfigureAwait(ContinueOnCapturedContext);
        }

        /// <summary>
        /// A GET carries a JSON body when an entity is passed.
        /// </summary>
        protected Task<T> BasicGet<T>(string path, CancellationToken? cancellationToken = null, object entity = null)
        {
            return BasicSend<T>(path, HttpMethod.Get, cancellationToken, entity);
        }

        protected Task<T> BasicPut<T>(string path, CancellationToken? cancellationToken = null, object entity = null)
        {
            return BasicSend<T>(path, HttpMethod.Put, cancellationToken, entity);
        }

        /// <summary>
        /// Sends a PUT typed multipart/mixed with the given boundary, which must match the
        /// separator used between parts inside the stream.
        /// </summary>
        protected async Task<T> BasicMultipart<T>(string path, string boundary, Stream multipartStream, CancellationToken? cancellationToken = null)
        {
            HttpContent content = new StreamContent(multipartStream);
            content.Headers.ContentType = new MediaTypeHeaderValue("multipart/mixed");
            content.Headers.ContentType.Parameters.Add(new NameValueHeaderValue("boundary", boundary));
            using var response = await DoSend(path, HttpMethod.Put, cancellationToken, content).ConfigureAwait(ContinueOnCapturedContext);
            return await DeserializeResponse<T>(response).ConfigureAwait(ContinueOnCapturedContext);
        }

        protected Task<T> BasicPost<T>(string path, CancellationToken? cancellationToken = null, object entity = null)
        {
            return BasicSend<T>(path, HttpMethod.Post, cancellationToken, entity);
        }

        protected Task<T> StreamPost<T>(string path, Stream stream, CancellationToken? cancellationToken = null)
        {
            return StreamSend<T>(path, HttpMethod.Post, cancellationToken, stream);
        }

        protected Task EmptyGet(string path, CancellationToken? cancellationToken = null)
        {
            return EmptySend(path, HttpMethod.Get, cancellationToken, null);
        }

        protected Task EmptyPost(string path, CancellationToken? cancellationToken = null, object entity = null)
        {
            return EmptySend(path, HttpMethod.Post, cancellationToken, entity);
        }

        protected Task EmptyPut(string path, CancellationToken? cancellationToken = null, object entity = null)
        {
            return EmptySend(path, HttpMethod.Put, cancellationToken, entity);
        }

        protected Task EmptyDelete(string path, CancellationToken? cancellationToken = null, object entity = null)
        {
            return EmptySend(path, HttpMethod.Delete, cancellationToken, entity);
        }
    }
}
