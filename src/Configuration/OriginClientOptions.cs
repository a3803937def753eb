using System.Diagnostics;

using Origin.Client.Security;

namespace Origin.Client.Configuration;

/// <summary>
/// Central configuration for Origin Client SDK connecting to Origin authentication service.
/// </summary>
public sealed class OriginClientOptions
{
    /// <summary>
    /// Resolved last by BaseUrl, after the explicit value and ORIGIN_AUTH_BASE_URL.
    /// WarnIfProductionDefault compares against this exact string, so a trailing slash or case
    /// change here would stop the warning from firing.
    /// </summary>
    private const string ProductionDefaultBaseUrl = "https://api.auth-service.example";

    private static readonly object WarnLock = new();
    private static readonly TraceSource Log = new("Origin.Client")
    {
        Switch = { Level = SourceLevels.Warning }
    };

    /// <summary>
    /// Process-wide flag: 0 until the first warning is written, then 1. Static so that every
    /// options instance shares one warning, not one per instance.
    /// </summary>
    private static int _productionDefaultWarned;
    private string? _baseUrl;
    private string? _authority;
    private string? _clientId;
    private string? _clientSecret;
    private string? _environment;
    private string? _permissionsToken;
    private bool? _warnOnProductionDefault;

    /// <summary>
    /// Gets or sets the base URL for the Origin authentication service gateway.
    /// If not set, uses the ORIGIN_AUTH_BASE_URL environment variable, falling back to
    /// <see cref="ProductionDefaultBaseUrl"/>.
    ///
    /// <para><b>Hosts should set this explicitly or via <c>ORIGIN_AUTH_BASE_URL</c>.</b>
    /// Silently targeting the public production endpoint is almost always a
    /// misconfiguration (a forgotten env var, a stale <c>.env.local</c>, or a
    /// missing options binding) and the SDK has no way to tell intent.</para>
    ///
    /// <para>When the value resolves to <see cref="ProductionDefaultBaseUrl"/> via the
    /// silent fallback (no explicit <see cref="BaseUrl"/> setter override and no
    /// env var), <see cref="WarnIfProductionDefault"/> emits a one-shot warning line to the
    /// <c>Origin.Client</c> trace source. Opt out via
    /// <see cref="WarnOnProductionDefault"/> or
    /// the <c>ORIGIN_AUTH_WARN_ON_PRODUCTION_DEFAULT</c> environment variable.</para>
    /// </summary>
    public string BaseUrl
    {
        // The explicit value wins even when it is an empty string, since only null falls through
        // to the environment variable and then to the production default.
        get => _baseUrl ?? GetEnv("ORIGIN_AUTH_BASE_URL") ?? ProductionDefaultBaseUrl;
        set => _baseUrl = value;
    }

    /// <summary>
    /// Gets or sets the IdentityAuthority base URL. If not set, derived from <see cref="BaseUrl"/>.
    /// </summary>
    public string Authority
    {
        // Unlike BaseUrl, an empty explicit value falls back too. A BaseUrl ending in "/" yields a
        // double slash here, because this path does not trim it.
        get => !string.IsNullOrEmpty(_authority) ? _authority : BaseUrl + "/realms/origin";
        set => _authority = value;
    }

    /// <summary>
    /// Gets or sets the embedded client identifier. If not set, uses ORIGIN_AUTH_CLIENT_ID environment variable.
    /// </summary>
    public string ClientId
    {
        get => _clientId ?? GetEnv("ORIGIN_AUTH_CLIENT_ID") ?? string.Empty;
        set => _clientId = value;
    }

    /// <summary>
    /// Gets or sets the embedded client secret for confidential clients. If not set, uses ORIGIN_AUTH_CLIENT_SECRET environment variable.
    /// </summary>
    public string? ClientSecret
    {
        // An empty ORIGIN_AUTH_CLIENT_SECRET is treated as unset and yields null, so a blank
        // variable still counts as a public client. An explicit empty string set in code is
        // returned as is.
        get => _clientSecret ?? (GetEnv("ORIGIN_AUTH_CLIENT_SECRET") is { Length: > 0 } v ? v : null);
        set => _clientSecret = value;
    }

    /// <summary>
    /// Gets or sets the environment name (e.g., "production", "staging", "development"). If not set, uses ORIGIN_AUTH_ENVIRONMENT environment variable, defaulting to "production".
    /// </summary>
    public string Environment
    {
        get => _environment ?? GetEnv("ORIGIN_AUTH_ENVIRONMENT") ?? "production";
        set => _environment = value;
    }

    /// <summary>
    /// Gets or sets the optional permissions token used for enhanced authentication/authorization.
    /// If not set, uses the ORIGIN_AUTH_PERMISSIONS environment variable.
    /// </summary>
    public string? PermissionsToken
    {
        get => _permissionsToken ?? GetEnv("ORIGIN_AUTH_PERMISSIONS");
        set => _permissionsToken = value;
    }

    /// <summary>
    /// When true (default), <see cref="WarnIfProductionDefault"/> emits a one-line warning to the
    /// <c>Origin.Client</c> trace source if <see cref="BaseUrl"/> has no explicit configuration.
    /// The dedupe is process-wide: the first warning wins, all later calls in the same process stay silent.
    ///
    /// <para><b>This is a configuration sanity-check warning, not an error.</b>
    /// The SDK does NOT throw on this path.</para>
    ///
    /// <para>Set to <c>false</c> in code or to
    /// <c>ORIGIN_AUTH_WARN_ON_PRODUCTION_DEFAULT=0</c> to suppress.</para>
    /// </summary>
    public bool WarnOnProductionDefault
    {
        // An explicit setting takes precedence over the environment variable, so a host can
        // re-enable the warning per instance even when the process has opted out.
        get => _warnOnProductionDefault ?? ShouldWarnOnProductionDefaultDefault();
        set => _warnOnProductionDefault = value;
    }

    private bool ShouldWarnOnProductionDefaultDefault()
    {
        var env = GetEnv("ORIGIN_AUTH_WARN_ON_PRODUCTION_DEFAULT");
        // An unset variable means warn. Only "1" or a case-insensitive "true" keeps the warning
        // on, so any other value, including "yes" or an empty string, suppresses it.
        return env is null
            || env == "1"
            || env.Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Gets or sets the optional audience.</summary>
    public string? Audience { get; set; }

    /// <summary>Gets or sets the optional realm.</summary>
    public string? Realm { get; set; }

    /// <summary>Gets the multi-tenant context holder.</summary>
    public TenantContext TenantContext { get; } = new TenantContext();

    /// <summary>
    /// Raised when a request is unauthorized. A handler returns true when it has taken
    /// responsibility for the unauthorized response.
    /// </summary>
    public event Func<UnauthorizedContext, Task<bool>>? OnUnauthorizedAsync;

    /// <summary>
    /// Dispatches an OnUnauthorizedAsync signal across all subscribers; returns true when at least one
    /// subscriber accepted (took responsibility for refresh).
    /// </summary>
    internal async Task<bool> RaiseUnauthorizedAsync(UnauthorizedContext ctx)
    {
        // Copies the delegate first so that subscribers added or removed during dispatch do not
        // affect this pass.
        var handler = OnUnauthorizedAsync;
        if (handler is null) return false;
        // Handlers run one at a time in subscription order, and each is awaited before the next.
        // The first handler that returns true stops the loop, so later handlers never see that
        // context. An exception from any handler propagates to the caller.
        foreach (var d in handler.GetInvocationList().Cast<Func<UnauthorizedContext, Task<bool>>>())
        {
            var accepted = await d(ctx);
            if (accepted) return true;
        }
        return false;
    }

    /// <summary>
    /// Gets or sets the default OpenID Connect scopes. Defaults to "openid profile email offline_access".
    /// </summary>
    public string DefaultScope { get; set; } = "openid profile email offline_access";

    /// <summary>
    /// Gets or sets a value indicating whether to validate SSL certificates. Default true (production-safe).
    /// Set to false ONLY for local development against self-signed certs.
    /// </summary>
    public bool ValidateSslCertificates { get; set; } = true;

    /// <summary>
    /// Gets or sets the HTTP timeout in seconds. Default 30 seconds.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Gets or sets the IHttpClientFactory named client name. Default "OriginHttpClient".
    /// </summary>
    public string HttpClientName { get; set; } = "OriginHttpClient";

    private static string? GetEnv(string name) => System.Environment.GetEnvironmentVariable(name);

    /// <summary>
    /// If <see cref="BaseUrl"/> resolves to
    /// <see cref="ProductionDefaultBaseUrl"/> with no explicit configuration,
    /// emit a one-line warning to <c>Origin.Client</c> trace source.
    /// Deduplicated process-wide via <see cref="_productionDefaultWarned"/> so
    /// the warning is written at most once per process. Honors
    /// <see cref="WarnOnProductionDefault"/> / the
    /// <c>ORIGIN_AUTH_WARN_ON_PRODUCTION_DEFAULT</c> env var so a host can opt
    /// out either per-instance or per-process.
    /// </summary>
    public void WarnIfProductionDefault()
    {
        // The cheap checks run before taking the lock, so configured hosts never contend on it.
        if (!WarnOnProductionDefault) return;
        // An explicit value suppresses the warning even if it equals the production address,
        // because choosing it was deliberate.
        if (_baseUrl is not null) return;
        if (GetEnv("ORIGIN_AUTH_BASE_URL") is not null) return;
        if (BaseUrl != ProductionDefaultBaseUrl) return;
        lock (WarnLock)
        {
            // The flag is set before the write. If TraceEvent throws, the warning is still
            // considered emitted and is never retried.
            if (Interlocked.CompareExchange(ref _productionDefaultWarned, 1, 0) != 0) return;
            Log.TraceEvent(
                TraceEventType.Warning,
                id: 1,
                "Origin.Client.BaseUrl is the production default "
                + $"({ProductionDefaultBaseUrl}) with no explicit override. "
                + "Set options.BaseUrl or the ORIGIN_AUTH_BASE_URL env var. "
                + "Set OriginClientOptions.WarnOnProductionDefault = false "
                + "to suppress this warning.");
        }
    }
}
