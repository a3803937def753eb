using System;
using Origin.Client.Authentication;
using Origin.Client.Configuration;

namespace Origin.Client;

/// <summary>
/// High-level authentication client that wraps the Authentication API client
/// and, when a client id is given, a token manager.
///
/// <para><b>Lifecycle:</b> Create once and reuse. Do NOT dispose per-request; dispose only
/// at application shutdown.</para>
/// </summary>
public class OriginAuthClient : IDisposable
{
    private bool _disposed;

    /// <summary>
    /// A token manager is created only when a client id is given; without one, Tokens stays null.
    /// </summary>
    public OriginAuthClient(Uri baseUri, string? clientId = null, string? clientSecret = null)
    {
        Authentication = new AuthenticationApiClient(baseUri);

        // A null and an empty client id are treated alike, so both skip the token manager.
        if (!string.IsNullOrEmpty(clientId))
        {
            Tokens = new TokenManager(Authentication, clientId, clientSecret);
        }
    }

    public OriginAuthClient(string domain, string? clientId = null, string? clientSecret = null)
        : this(new Uri($"https://{domain}"), clientId, clientSecret)
    {
    }

    /// <summary>
    /// Takes an existing authentication client, and this instance disposes it on Dispose, so the
    /// caller must not keep using it afterwards.
    /// </summary>
    public OriginAuthClient(AuthenticationApiClient authClient, string? clientId = null, string? clientSecret = null)
    {
        Authentication = authClient ?? throw new ArgumentNullException(nameof(authClient));

        if (!string.IsNullOrEmpty(clientId))
        {
            Tokens = new TokenManager(Authentication, clientId, clientSecret);
        }
    }

    /// <summary>
    /// Gets the underlying Authentication API client for advanced scenarios.
    /// Use this when you need methods not exposed through the convenience properties.
    /// </summary>
    public AuthenticationApiClient Authentication { get; }

    /// <summary>
    /// Gets the token manager.
    /// Null if no ClientId was provided in the constructor.
    /// </summary>
    public TokenManager? Tokens { get; }

    /// <summary>
    /// Gets the configured base URI.
    /// </summary>
    public Uri BaseUri => Authentication.BaseUri;

    public void Dispose()
    {
        // Repeat calls are no-ops, so disposing twice never disposes the inner clients twice.
        if (_disposed)
            return;

        _disposed = true;

        // The token manager is disposed before the client it was built on.
        Tokens?.Dispose();
        Authentication.Dispose();
    }
}
