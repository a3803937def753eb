namespace Origin.Client.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Origin.Client.Core.Exceptions;

    /// <summary>
    /// <see cref="IAuthenticationConnection"/> over an <see cref="HttpClient"/>. A body that is
    /// already <see cref="HttpContent"/> (a form, say) is sent as it is; any other body goes out as
    /// JSON. A string result is the response body unparsed.
    /// </summary>
    public class HttpClientAuthenticationConnection : IAuthenticationConnection, IDisposable
    {
        private readonly HttpClient _http;
        private readonly bool _ownsHttpClient;

        /// <summary>
        /// A given HttpClient stays the caller's; without one, this connection makes its own and
        /// disposes it.
        /// </summary>
        public HttpClientAuthenticationConnection(HttpClient? httpClient = null)
        {
            _ownsHttpClient = httpClient == null;
            _http = httpClient ?? new HttpClient();
        }

        public Task<T?> GetAsync<T>(Uri uri, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
            => SendAsync<T>(HttpMethod.Get, uri, null, headers, cancellationToken);

        /// <summary>
        /// Throws <see cref="ErrorApiException"/> when the server answers with a non-success status.
        /// </summary>
        public async Task<T?> SendAsync<T>(HttpMethod method, Uri uri, object? body, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        {
            using var request = new HttpRequestMessage(method, uri)
            {
                Content = body switch
                {
                    null => null,
                    HttpContent content => content,
                    _ => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"),
                },
            };
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw CreateError(response.StatusCode, text);
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)text;
            }

            return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text);
        }

        private static ErrorApiException CreateError(HttpStatusCode statusCode, string body)
        {
            try
            {
                var error = JObject.Parse(body);
                return new ErrorApiException(statusCode, (string?)error["error"], (string?)(error["error_description"] ?? error["message"]));
            }
            catch (JsonException)
            {
                return new ErrorApiException(statusCode, body, null);
            }
        }

        public void Dispose()
        {
            if (_ownsHttpClient)
            {
                _http.Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }
}
