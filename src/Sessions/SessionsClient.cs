/*
 * Calls the session endpoints under BaseUrl plus "/v1/sessions", listing, fetching and revoking
 * sessions. Read calls unwrap the Data member of a ResponseEnvelope and return a
 * default-constructed object instead of null when the envelope or its Data is missing. Delete
 * calls return nothing and only check the status code, so a non-2xx reply throws
 * HttpRequestException.
 */
using System.Net.Http.Json;
using Origin.Client.Configuration;

namespace Origin.Client.Sessions;

/// <summary>HTTP client for session management operations.</summary>
public class SessionsClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    public SessionsClient(HttpClient http, OriginClientOptions options)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>Lists user sessions for the current tenant.</summary>
    public async Task<SessionListResponse> ListAsync(CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync(_options.BaseUrl + "/v1/sessions", cancellationToken);
        response.EnsureSuccessStatusCode();
        var envelope = await response.Content.ReadFromJsonAsync<ResponseEnvelope<SessionListResponse>>(cancellationToken);
        // With an empty or null envelope the caller gets Total 0, HasMore false, an empty Items
        // list, Page 1 and PageSize 20, never null.
        return envelope?.Data ?? new SessionListResponse();
    }

    /// <summary>Gets a single session by ID.</summary>
    public async Task<SessionResponse> GetByIdAsync(string sessionId, CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync(_options.BaseUrl + "/v1/sessions/" + sessionId, cancellationToken);
        response.EnsureSuccessStatusCode();
        var envelope = await response.Content.ReadFromJsonAsync<ResponseEnvelope<SessionResponse>>(cancellationToken);
        // The fallback has an empty Id, which is how a caller can tell an absent session from a
        // real one.
        return envelope?.Data ?? new SessionResponse();
    }

    /// <summary>Revokes a single session.</summary>
    public async Task RevokeAsync(string sessionId, CancellationToken cancellationToken = default)
    {
        var response = await _http.DeleteAsync(_options.BaseUrl + "/v1/sessions/" + sessionId, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Revokes all other sessions, keeping the current one.
    /// </summary>
    public async Task RevokeAllOthersAsync(CancellationToken cancellationToken = default)
    {
        // Shares its prefix with the single-session path, so passing "others" as the sessionId to
        // RevokeAsync builds this same URL.
        var response = await _http.DeleteAsync(_options.BaseUrl + "/v1/sessions/others", cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Revokes all sessions.
    /// </summary>
    public async Task RevokeAllAsync(CancellationToken cancellationToken = default)
    {
        // The bare collection path, with no session segment, is what separates this from the
        // single and "others" revocations.
        var response = await _http.DeleteAsync(_options.BaseUrl + "/v1/sessions", cancellationToken);
        response.EnsureSuccessStatusCode();
    }
}

/// <summary>A page of sessions.</summary>
public class SessionListResponse
{
    public long Total { get; set; }
    public bool HasMore { get; set; }
    public List<SessionResponse> Items { get; set; } = new();
    /// <summary>
    /// These defaults apply when the JSON omits the fields and in the empty fallback built by
    /// ListAsync.
    /// </summary>
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

/// <summary>A user session.</summary>
public class SessionResponse
{
    public string Id { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public string? IpAddress { get; set; }
    public string? UserAgent { get; set; }
    /// <summary>
    /// Marks the session of the caller's own request; RevokeAllOthersAsync leaves that one in
    /// place.
    /// </summary>
    public bool IsCurrent { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime LastActiveAt { get; set; }
}
