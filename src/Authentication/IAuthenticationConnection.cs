/*
 * Declares a generic transport for typed calls, where GetAsync and SendAsync return a T that may
 * be null and accept optional headers, plus a signature algorithm enum.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Origin.Client.Authentication
{
    public interface IAuthenticationConnection
    {
        Task<T?> GetAsync<T>(Uri uri, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
        Task<T?> SendAsync<T>(HttpMethod method, Uri uri, object? body, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
    }
    /// <summary>
    /// The converter writes the member name, so JSON holds "RS256" or "HS256" rather than 0 or 1.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum JwtSignatureAlgorithm
    {
        RS256, HS256
    }
}
