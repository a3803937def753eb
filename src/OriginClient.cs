using System;
using System.Net.Http;
using Origin.Client.Authentication;
using Origin.Client.Configuration;
using Origin.Client.Tenants;
using Origin.Client.Users;
using Origin.Client.Security;
using Origin.Client.OAuth;
using Origin.Client.Mfa;
using Origin.Client.Sessions;
using Origin.Client.Webhooks;
using Origin.Client.Billing;
using Origin.Client.Audit;
using Origin.Client.Health;
using Origin.Client.Tokens;

namespace Origin.Client;

/// <summary>
/// Primary client for the Origin Authorization API.
/// This is the single point of access for all Origin Authorization operations.
/// </summary>
/// <remarks>
/// <para><b>Lifecycle:</b> Create OriginClient once and share it, so its HttpClient and
/// sub-clients are reused. Disposing it disposes the token manager and the
/// authentication API client.</para>
/// </remarks>
public class OriginClient : IOriginClient, IDisposable {
    private AuthenticationApiClient? _authApiClient;

    /// <summary>
    /// Both arguments are required. The sub-clients are built here, so Options must already hold
    /// BaseUrl and the client id when this runs.
    /// </summary>
    public OriginClient(HttpClient httpClient, OriginClientOptions options)
    {
        HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        Options = options ?? throw new ArgumentNullException(nameof(options));
        // Only warns; construction goes on whatever the check finds.
        Options.WarnIfProductionDefault();
        InitializeClients();
    }

    /// <summary>
    /// Gets the HTTP client used for API requests.
    /// </summary>
    public HttpClient HttpClient { get; }

    /// <summary>
    /// Gets the client configuration options.
    /// </summary>
    public OriginClientOptions Options { get; }

    /// <summary>
    /// Gets the authentication client for login, token, and logout operations.
    /// </summary>
    public AuthClient Auth { get; private set; } = null!;

    /// <summary>
    /// Gets the users client for user management operations.
    /// </summary>
    public UsersClient Users { get; private set; } = null!;

    /// <summary>
    /// Gets the tenants client for tenant management operations.
    /// </summary>
    public TenantsClient Tenants { get; private set; } = null!;

    /// <summary>
    /// Gets the permissions client for permission management operations.
    /// </summary>
    public PermissionsClient Permissions { get; private set; } = null!;

    /// <summary>
    /// Gets the OAuth client for OAuth flow operations.
    /// </summary>
    public OAuthClient OAuth { get; private set; } = null!;

    /// <summary>
    /// Gets the MFA client for multi-factor authentication operations.
    /// </summary>
    public MfaClient Mfa { get; private set; } = null!;

    /// <summary>
    /// Gets the sessions client for session management operations.
    /// </summary>
    public SessionsClient Sessions { get; private set; } = null!;

    /// <summary>
    /// Gets the webhooks client for webhook subscription management.
    /// </summary>
    public WebhooksClient Webhooks { get; private set; } = null!;

    /// <summary>
    /// Gets the billing client for quota and subscription management.
    /// </summary>
    public BillingClient Billing { get; private set; } = null!;

    /// <summary>
    /// Gets the audit logs client for searching and exporting audit entries.
    /// </summary>
    public AuditClient Audit { get; private set; } = null!;

    /// <summary>
    /// Gets the health client for service health checks.
    /// </summary>
    public HealthClient Health { get; private set; } = null!;

    /// <summary>
    /// Gets the tokens client for token verification.
    /// </summary>
    public TokensClient Tokens { get; private set; } = null!;

    private TokenManager? _tokenManager;

    /// <summary>
    /// Disposes only what this instance created. The injected HttpClient is left open because its
    /// owner is the caller.
    /// </summary>
    public virtual void Dispose() {
        _tokenManager?.Dispose();
        _authApiClient?.Dispose();
        GC.SuppressFinalize(this);
    }

    private void InitializeClients()
    {
        // The AuthenticationApiClient is created without a connection of its own;
        // the other sub-clients use the injected HttpClient.
        var baseUri = new Uri(Options.BaseUrl);
        // BaseUrl must be an absolute URI, otherwise the Uri constructor throws and the client
        // cannot be constructed.
        _authApiClient = new AuthenticationApiClient(baseUri);

        if (!string.IsNullOrEmpty(Options.ClientId))
        {
            // Created only when a client id is configured, so TokensClient may receive null and
            // must work without a token manager.
            _tokenManager = new TokenManager(_authApiClient, Options.ClientId, Options.ClientSecret);
        }

        // Auth goes through the authentication client, while every other sub-client shares the
        // injected HttpClient and the same Options instance.
        Auth = new AuthClient(_authApiClient);
        Users = new UsersClient(HttpClient, Options);
        Tenants = new TenantsClient(HttpClient, Options);
        Permissions = new PermissionsClient(HttpClient, Options);
        OAuth = new OAuthClient(HttpClient, Options);
        Mfa = new MfaClient(HttpClient, Options);
        Sessions = new SessionsClient(HttpClient, Options);
        Webhooks = new WebhooksClient(HttpClient, Options);
        Billing = new BillingClient(HttpClient, Options);
        Audit = new AuditClient(HttpClient, Options);
        Health = new HealthClient(HttpClient, Options);
        Tokens = new TokensClient(HttpClient, Options, _tokenManager);
    }
}
