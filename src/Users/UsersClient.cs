/*
 * Wraps the user endpoints of the REST API. Each method builds its URL by appending a path to the
 * configured base URL and sends it through the shared HttpClient. It throws on a non-success
 * status, then deserializes the JSON body with System.Text.Json into the request and response
 * types declared below. The only state is the two references captured by the constructor.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Origin.Client.Configuration;

namespace Origin.Client.Users;

/// <summary>
/// Client for user management operations.
/// </summary>
public class UsersClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    /// <summary>
    /// Both arguments are required; OriginClient passes its shared HttpClient and options here.
    /// </summary>
    public UsersClient(HttpClient http, OriginClientOptions options)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// Gets the current authenticated user's profile.
    /// </summary>
    public async Task<UserProfileResponse> GetCurrentUserAsync(
        CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync(_options.BaseUrl + "/v1/users/me", cancellationToken);
        // EnsureSuccessStatusCode throws HttpRequestException on any non-2xx status, so callers
        // see failures as exceptions rather than as a null result.
        response.EnsureSuccessStatusCode();
        // ReadFromJsonAsync yields null for a literal JSON null body, even though the declared
        // return type is non-nullable.
        var result = await response.Content.ReadFromJsonAsync<UserProfileResponse>(cancellationToken);

        return result;
    }

    /// <summary>
    /// Gets a user by ID.
    /// </summary>
    public async Task<UserProfileResponse> GetByIdAsync(
        string userId,
        CancellationToken cancellationToken = default)
    {
        // The id goes into the path as given, with no escaping.
        var response = await _http.GetAsync(_options.BaseUrl + "/v1/users/" + userId, cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<UserProfileResponse>(cancellationToken);

        return result;
    }

    /// <summary>
    /// Creates a new user.
    /// </summary>
    public async Task<UserProfileResponse> CreateAsync(
        CreateUserRequest request,
        CancellationToken cancellationToken = default)
    {
        // If the HttpClient's pipeline includes RetryHandler, this POST carries no Idempotency-Key
        // header, so it is sent only once, with no retries.
        var response = await _http.PostAsJsonAsync(_options.BaseUrl + "/v1/users", request, cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<UserProfileResponse>(cancellationToken);

        return result;
    }

    /// <summary>
    /// Updates an existing user.
    /// </summary>
    public async Task<UserProfileResponse> UpdateAsync(
        string userId,
        UpdateUserRequest request,
        CancellationToken cancellationToken = default)
    {
        // With the default web serializer settings, null properties of the request are written as
        // JSON nulls, not omitted.
        var response = await _http.PatchAsJsonAsync(
            _options.BaseUrl + "/v1/users/" + userId,
            request,
            cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<UserProfileResponse>(cancellationToken);

        return result;
    }

    /// <summary>
    /// Deletes a user.
    /// </summary>
    public async Task DeleteAsync(
        string userId,
        CancellationToken cancellationToken = default)
    {
        // Returns nothing on success; any response body is ignored.
        var response = await _http.DeleteAsync(_options.BaseUrl + "/v1/users/" + userId, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Lists users with optional filtering and pagination.
    /// </summary>
    public async Task<PaginatedResponse<UserProfileResponse>> ListAsync(
        string tenantId,
        int page = 1,
        int pageSize = 20,
        string? status = null,
        CancellationToken cancellationToken = default)
    {
        // pageSize is capped at 100 before use, so 250 becomes 100, while smaller or negative
        // values pass through unchanged. tenantId and page are placed in the query unescaped.
        var query = $"tenantId={tenantId}&page={page}&pageSize={Math.Min(pageSize, 100)}";
        // status is added only when non-empty, so null and an empty string both mean no filter.
        if (!string.IsNullOrEmpty(status))
            query += $"&status={status}";

        var response = await _http.GetAsync(_options.BaseUrl + "/v1/users?" + query, cancellationToken);
        response.EnsureSuccessStatusCode();
        var users = await response.Content.ReadFromJsonAsync<PaginatedResponse<UserProfileResponse>>(cancellationToken);

        return users;
    }

    /// <summary>
    /// Searches users by email or username.
    /// </summary>
    public async Task<List<UserProfileResponse>> SearchAsync(
        string tenantId,
        string query,
        CancellationToken cancellationToken = default)
    {
        // Only the search text is escaped with Uri.EscapeDataString, so "a b&c" becomes
        // "a%20b%26c"; tenantId is inserted as given.
        var response = await _http.GetAsync(
            $"{_options.BaseUrl}/v1/users/search?tenantId={tenantId}&q={Uri.EscapeDataString(query)}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
        var users = await response.Content.ReadFromJsonAsync<List<UserProfileResponse>>(cancellationToken);

        return users;
    }
}

/// <summary>
/// Request to update user details.
/// </summary>
public class UpdateUserRequest
{
    /// <summary>
    /// User's display name.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// User's phone number.
    /// </summary>
    public string? PhoneNumber { get; set; }

    /// <summary>
    /// Custom metadata fields.
    /// </summary>
    public Dictionary<string, object?>? CustomFields { get; set; }
}

/// <summary>
/// Request to create a user.
/// </summary>
public class CreateUserRequest
{
    /// <summary>
    /// Email defaults to an empty string, not null, so it serializes as "" when unset.
    /// </summary>
    public string Email { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? PhoneNumber { get; set; }
    public string? TenantId { get; set; }

    /// <summary>
    /// Initial password; a user created without one signs in passwordless.
    /// </summary>
    public string? Password { get; set; }
}

/// <summary>
/// A user's profile.
/// </summary>
public class UserProfileResponse
{
    /// <summary>
    /// Id and Status default to empty strings, so a response missing them deserializes to "" rather
    /// than null.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? PhoneNumber { get; set; }
    public string? TenantId { get; set; }
    public string Status { get; set; } = string.Empty;
    public Dictionary<string, object?>? CustomFields { get; set; }
    public DateTime CreatedAt { get; set; }
}
