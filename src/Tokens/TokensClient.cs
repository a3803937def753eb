using System.Net.Http.Json;
using Origin.Client.Configuration;

namespace Origin.Client.Tokens;

/// <summary>HTTP client for token management operations.</summary>
public class TokensClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;
    private readonly Authentication.TokenManager? _tokenManager;

    public TokensClient(
        HttpClient http,
        OriginClientOptions options,
        Authentication.TokenManager? tokenManager = null)
    {
        // The token manager is optional here, so only the store and refresh operations depend on
        // it. Listing and revoking work without it.
        _tokenManager = tokenManager;
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>Stores an <see cref="Authentication.Models.AccessTokenResponse"/> in the client's in-memory
    /// token store.
    /// Throws <see cref="InvalidOperationException"/> if no token manager is available, i.e. no clientId was
    /// provided during <c>AddOriginAuth</c> registration.</summary>
    public void StoreAsync(Authentication.Models.AccessTokenResponse response)
    {
        if (response == null)
            throw new ArgumentNullException(nameof(response));

        if (_tokenManager == null)
            throw new InvalidOperationException(
                "Token store is only available when a clientId was provided during SDK registration. " +
                "Call AddOriginAuth(baseUrl, clientId, clientSecret?) to enable the token store.");

        _tokenManager.SetTokens(response);
    }

    /// <summary>Lists all tokens for the current tenant.</summary>
    public async Task<List<StoredTokenResponse>> GetAllAsync(
        CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync(
            _options.BaseUrl + "/v1/tokens", cancellationToken);

        response.EnsureSuccessStatusCode();

        var tokens = await response.Content
            .ReadFromJsonAsync<List<StoredTokenResponse>>(cancellationToken);

        // A JSON null body is returned as null despite the non-null return type.
        return tokens!;
    }

    /// <summary>Revokes a single token by ID.</summary>
    public async Task RevokeAsync(
        string tokenId,
        CancellationToken cancellationToken = default)
    {
        // Null and empty IDs are rejected before any request. The ID is escaped so slashes or
        // spaces stay inside a single path segment.
        if (string.IsNullOrEmpty(tokenId))
            throw new ArgumentException("Token ID is required.", nameof(tokenId));

        var response = await _http.DeleteAsync(
            _options.BaseUrl + "/v1/tokens/" + Uri.EscapeDataString(tokenId),
            cancellationToken);

        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Asks the token manager to refresh the access token.
    ///
    /// Throws <see cref="InvalidOperationException"/> if no token manager is available, i.e. no clientId was
    /// provided during <c>AddOriginAuth</c> registration.
    /// </summary>
    public async Task<bool> RefreshAsync(CancellationToken cancellationToken = default)
    {
        if (_tokenManager == null)
            throw new InvalidOperationException(
                "Token refresh is only available when a clientId was provided during SDK registration. " +
                "Call AddOriginAuth(baseUrl, clientId, clientSecret?) to enable automatic refresh.");

        // The result of the manager's refresh is passed through unchanged, and
        // ConfigureAwait(false) avoids resuming on the caller's context.
        return await _tokenManager.RefreshAsync(cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>A token issued for the current tenant.</summary>
public class StoredTokenResponse
{
    public string Id { get; set; } = string.Empty;
    public string TokenType { get; set; } = string.Empty;
    public string? ClientId { get; set; }
    public string? UserId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime ExpiresAt { get; set; }
}
