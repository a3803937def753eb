/*
 * Wraps the authorization server's token, introspection, revocation and discovery endpoints as
 * async calls that share one HttpClient and one options object. Each POST sends a form-urlencoded
 * body carrying the configured client id and secret, and optional fields are added only when
 * non-empty. Every URL is built by appending a fixed path to Authority. Each method calls
 * EnsureSuccessStatusCode before touching the body, so a non-2xx reply surfaces as an
 * HttpRequestException and nothing is deserialized.
 */
using System.Net.Http.Json;
using Origin.Client.Configuration;

namespace Origin.Client.OAuth;

/// <summary>HTTP client for OAuth 2.0/OIDC operations.</summary>
public class OAuthClient
{
    /// <summary>
    /// Shared by all calls; this class sets no headers of its own, so any authentication must come
    /// from how the HttpClient was configured.
    /// </summary>
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    public OAuthClient(HttpClient http, OriginClientOptions options)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>Exchanges an authorization code for tokens.</summary>
    public async Task<TokenResponse> ExchangeCodeAsync(
        ExchangeCodeRequest request,
        CancellationToken cancellationToken = default)
    {
        // A null ClientSecret is sent as an empty client_secret field rather than left out, so the
        // field is always present.
        var content = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("grant_type", "authorization_code"),
            new KeyValuePair<string, string>("code", request.Code),
            new KeyValuePair<string, string>("redirect_uri", request.RedirectUri),
            new KeyValuePair<string, string>("client_id", _options.ClientId),
            new KeyValuePair<string, string>("client_secret", _options.ClientSecret ?? string.Empty),
        });

        // Authority is joined by plain string concatenation, so the resulting URL depends on
        // exactly how Authority is written.
        var response = await _http.PostAsync(_options.Authority + "/oauth/token", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        var tokens = await response.Content.ReadFromJsonAsync<TokenResponse>(cancellationToken);
        // The ! only silences the nullable warning; no runtime null check is done.
        return tokens!;
    }

    /// <summary>Exchanges client credentials for an access token.</summary>
    public async Task<TokenResponse> ClientCredentialsAsync(
        string? scope = null,
        CancellationToken cancellationToken = default)
    {
        var parameters = new List<KeyValuePair<string, string>>
        {
            new("grant_type", "client_credentials"),
            new("client_id", _options.ClientId),
            new("client_secret", _options.ClientSecret ?? string.Empty),
        };

        // Scope is left out of the body entirely when null or empty, rather than sent as an empty
        // field.
        if (!string.IsNullOrEmpty(scope))
            parameters.Add(new("scope", scope));

        var content = new FormUrlEncodedContent(parameters);
        var response = await _http.PostAsync(_options.Authority + "/oauth/token", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        var tokens = await response.Content.ReadFromJsonAsync<TokenResponse>(cancellationToken);
        return tokens!;
    }

    /// <summary>Introspects (validates) an access token.</summary>
    public async Task<IntrospectionResponse> IntrospectAsync(
        string token,
        CancellationToken cancellationToken = default)
    {
        // Authenticates with the same client id and secret as the token calls; no token_type_hint
        // is sent here.
        var content = new FormUrlEncodedContent(new[]
        {
            new KeyValuePair<string, string>("token", token),
            new KeyValuePair<string, string>("client_id", _options.ClientId),
            new KeyValuePair<string, string>("client_secret", _options.ClientSecret ?? string.Empty),
        });

        var response = await _http.PostAsync(_options.Authority + "/oauth/introspect", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<IntrospectionResponse>(cancellationToken);
        return result!;
    }

    /// <summary>Revokes an OAuth token (access or refresh).</summary>
    public async Task RevokeAsync(
        string token,
        string? tokenTypeHint = null,
        CancellationToken cancellationToken = default)
    {
        var parameters = new List<KeyValuePair<string, string>>
        {
            new("token", token),
            new("client_id", _options.ClientId),
            new("client_secret", _options.ClientSecret ?? string.Empty),
        };

        // Like scope above, the hint is added only when it has a non-empty value.
        if (!string.IsNullOrEmpty(tokenTypeHint))
            parameters.Add(new("token_type_hint", tokenTypeHint));

        var content = new FormUrlEncodedContent(parameters);
        var response = await _http.PostAsync(_options.Authority + "/oauth/revoke", content, cancellationToken);
        // Success is judged only by the status code; no response body is read.
        response.EnsureSuccessStatusCode();
    }

    /// <summary>Gets the OpenID Connect discovery document.</summary>
    public async Task<OpenIdConnectDiscovery> GetDiscoveryAsync(
        CancellationToken cancellationToken = default)
    {
        // A plain GET with no form body or client credentials, unlike the other endpoints.
        var response = await _http.GetAsync(
            _options.Authority + "/.well-known/openid-configuration",
            cancellationToken);

        response.EnsureSuccessStatusCode();
        var discovery = await response.Content.ReadFromJsonAsync<OpenIdConnectDiscovery>(cancellationToken);
        return discovery!;
    }
}
