using System.Net.Http.Json;
using System.Net.Http.Headers;
using Origin.Client.Configuration;

namespace Origin.Client.Security;

/// <summary>
/// Manages direct permission grants for tenant users.
/// </summary>
public sealed class PermissionsClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    public PermissionsClient(HttpClient http, OriginClientOptions options)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// Assigns direct permissions to a tenant user.
    /// </summary>
    /// <param name="userId">Tenant user identifier.</param>
    /// <param name="permissions">Permissions to grant.</param>
    /// <param name="cancellationToken">Token to cancel the request.</param>
    public async Task AssignPermissionsToUserAsync(
        string userId,
        IReadOnlyCollection<Permission> permissions,
        CancellationToken cancellationToken = default)
    {
        // PermissionPath validates userId before any header or body is built, so an empty ID
        // throws ArgumentException first.
        using var request = new HttpRequestMessage(HttpMethod.Post, PermissionPath(userId));
        // This uses a dedicated management token per request instead of relying on the HttpClient
        // pipeline. A blank token throws before sending.
        AddAuthorization(request);
        // The body is a JSON object with a single "permissions" property holding the collection.
        request.Content = JsonContent.Create(new
        {
            permissions
        });

        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Lists direct permissions assigned to a tenant user.
    /// </summary>
    /// <param name="userId">Tenant user identifier.</param>
    /// <param name="cancellationToken">Token to cancel the request.</param>
    /// <returns>The user permissions in this tenant.</returns>
    public async Task<IReadOnlyList<Permission>> ListUserPermissionsAsync(
        string userId,
        CancellationToken cancellationToken = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, PermissionPath(userId));
        AddAuthorization(request);

        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var permissions = await response.Content.ReadFromJsonAsync<List<Permission>>(cancellationToken)
            .ConfigureAwait(false);
        // A JSON null body becomes an empty list, so callers never receive null.
        return permissions ?? [];
    }

    private string PermissionPath(string userId)
    {
        ArgumentException.ThrowIfNullOrEmpty(userId);
        // The ID is escaped so that it occupies exactly one path segment under the versioned
        // permissions route.
        return _options.BaseUrl +
            "/v1.0/security/permissions/users/" +
            Uri.EscapeDataString(userId);
    }

    private void AddAuthorization(HttpRequestMessage request)
    {
        var token = _options.PermissionsToken;

        // A whitespace-only token counts as missing, in the same way as null or empty.
        if (string.IsNullOrWhiteSpace(token))
        {
            throw new InvalidOperationException(
                "PermissionsClient requires a management token in PermissionsToken or ORIGIN_AUTH_PERMISSIONS.");
        }

        // The header is set on the request message, so it overrides any default Authorization
        // header only for this call.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }
}
