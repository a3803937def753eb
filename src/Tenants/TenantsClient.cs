using System.Net.Http.Json;
using Origin.Client.Configuration;
using Origin.Client.Security;

namespace Origin.Client.Tenants;

/// <summary>
/// HTTP client for the Tenants API.
///
/// <para>Before performing any write, list or settings operation, the client validates that the caller's
/// <see cref="TenantContext.Scope"/> is sufficient. Platform-only operations
/// (<see cref="CreateAsync"/>, <see cref="ArchiveAsync"/>) require
/// <see cref="TenantScope.PlatformOperator"/>. Tenant-scoped operations require
/// at least <see cref="TenantScope.TenantOperator"/>. If the scope is too low,
/// <see cref="InsufficientScopeException"/> is thrown immediately - no HTTP call is made.</para>
///
/// <para>Authentication is handled by the host application's <see cref="HttpClient"/>
/// pipeline. This client does not hold tokens directly.</para>
/// </summary>
public class TenantsClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    /// <summary>
    /// Authentication comes from the handlers on the injected HttpClient, and this class adds no
    /// headers of its own.
    /// </summary>
    public TenantsClient(HttpClient http, OriginClientOptions options)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    // ------------------------------------------------------------------
    // Read operations
    // ------------------------------------------------------------------

    /// <summary>
    /// Gets the current tenant for the authenticated session.
    /// </summary>
    public async Task<TenantResponse> GetCurrentAsync(CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync(_options.BaseUrl + "/v1/tenants/me", cancellationToken);
        response.EnsureSuccessStatusCode();
        var tenant = await response.Content.ReadFromJsonAsync<TenantResponse>(cancellationToken);
        return tenant!;
    }

    /// <summary>
    /// Gets a tenant by ID.
    /// </summary>
    public async Task<TenantResponse> GetByIdAsync(string tenantId, CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync(_options.BaseUrl + "/v1/tenants/" + tenantId, cancellationToken);
        // GetByIdAsync and the other tenant-ID routes append tenantId to the path as given, unlike
        // TokensClient.RevokeAsync, which escapes its ID. GetByIdAsync and GetCurrentAsync run no
        // scope check.
        response.EnsureSuccessStatusCode();
        var tenant = await response.Content.ReadFromJsonAsync<TenantResponse>(cancellationToken);
        return tenant!;
    }

    // ------------------------------------------------------------------
    // Write operations
    // ------------------------------------------------------------------

    /// <summary>
    /// Creates a new tenant.
    /// </summary>
    /// <exception cref="InsufficientScopeException">
    /// Thrown if scope is below <see cref="TenantScope.PlatformOperator"/>.
    /// </exception>
    public async Task<TenantResponse> CreateAsync(CreateTenantRequest request, CancellationToken cancellationToken = default)
    {
        // The check runs before any request is built, so an insufficient scope throws
        // InsufficientScopeException without any HTTP traffic.
        RequireScope(TenantScope.PlatformOperator, "tenants.create");

        var response = await _http.PostAsJsonAsync(_options.BaseUrl + "/v1/tenants", request, cancellationToken);
        response.EnsureSuccessStatusCode();
        var tenant = await response.Content.ReadFromJsonAsync<TenantResponse>(cancellationToken);
        return tenant!;
    }

    /// <summary>
    /// Updates tenant details (name, contact email, domain, settings). Uses PATCH semantics.
    /// </summary>
    /// <exception cref="InsufficientScopeException">
    /// Thrown if scope is below <see cref="TenantScope.TenantOperator"/>.
    /// </exception>
    public async Task<TenantResponse> UpdateAsync(
        string tenantId,
        UpdateTenantRequest request,
        CancellationToken cancellationToken = default)
    {
        RequireScope(TenantScope.TenantOperator, "tenants.update");

        var response = await _http.PatchAsJsonAsync(
            _options.BaseUrl + "/v1/tenants/" + tenantId,
            request,
            cancellationToken);

        response.EnsureSuccessStatusCode();
        var tenant = await response.Content.ReadFromJsonAsync<TenantResponse>(cancellationToken);
        return tenant!;
    }

    /// <summary>
    /// Archives a tenant.
    /// </summary>
    /// <exception cref="InsufficientScopeException">
    /// Thrown if scope is below <see cref="TenantScope.PlatformOperator"/>.
    /// </exception>
    public async Task ArchiveAsync(string tenantId, CancellationToken cancellationToken = default)
    {
        // Archiving needs the same platform scope as creation, while updating and settings changes
        // need only TenantOperator.
        RequireScope(TenantScope.PlatformOperator, "tenants.archive");

        var response = await _http.DeleteAsync(_options.BaseUrl + "/v1/tenants/" + tenantId, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Lists all tenants with pagination.
    /// </summary>
    /// <exception cref="InsufficientScopeException">
    /// Thrown if scope is below <see cref="TenantScope.TenantOperator"/>.
    /// </exception>
    public async Task<PaginatedResponse<TenantResponse>> ListAsync(
        int page = 1,
        int pageSize = 20,
        string? status = null,
        CancellationToken cancellationToken = default)
    {
        RequireScope(TenantScope.TenantOperator, "tenants.list");

        // Only an upper bound is applied to pageSize, so 250 is sent as 100. The page value and
        // any pageSize of 100 or less are sent as given.
        var qs = $"page={page}&pageSize={Math.Min(pageSize, 100)}";
        if (!string.IsNullOrEmpty(status))
            qs += "&status=" + status;

        var response = await _http.GetAsync(
            _options.BaseUrl + "/v1/tenants?" + qs,
            cancellationToken);

        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<PaginatedResponse<TenantResponse>>(cancellationToken);
        return result!;
    }

    // ------------------------------------------------------------------
    // Settings operations
    // ------------------------------------------------------------------

    /// <summary>
    /// Gets tenant settings (MFA policy, branding, rate limits).
    /// </summary>
    /// <exception cref="InsufficientScopeException">
    /// Thrown if scope is below <see cref="TenantScope.TenantOperator"/>.
    /// </exception>
    public async Task<TenantSettingsResponse> GetSettingsAsync(
        string tenantId,
        CancellationToken cancellationToken = default)
    {
        RequireScope(TenantScope.TenantOperator, "tenants.getSettings");

        var response = await _http.GetAsync(
            _options.BaseUrl + "/v1/tenants/" + tenantId + "/settings",
            cancellationToken);

        response.EnsureSuccessStatusCode();
        var settings = await response.Content.ReadFromJsonAsync<TenantSettingsResponse>(cancellationToken);
        return settings!;
    }

    /// <summary>
    /// Partial update of tenant settings (PATCH).
    /// </summary>
    /// <exception cref="InsufficientScopeException">
    /// Thrown if scope is below <see cref="TenantScope.TenantOperator"/>.
    /// </exception>
    public async Task<TenantSettingsResponse> UpdateSettingsAsync(
        string tenantId,
        UpdateTenantSettingsRequest request,
        CancellationToken cancellationToken = default)
    {
        RequireScope(TenantScope.TenantOperator, "tenants.updateSettings");

        var response = await _http.PatchAsJsonAsync(
            _options.BaseUrl + "/v1/tenants/" + tenantId + "/settings",
            request,
            cancellationToken);

        response.EnsureSuccessStatusCode();
        var settings = await response.Content.ReadFromJsonAsync<TenantSettingsResponse>(cancellationToken);
        return settings!;
    }

    // ------------------------------------------------------------------
    // Private helpers
    // ------------------------------------------------------------------

    private void RequireScope(TenantScope required, string operation)
    {
        // The comparison is on the enum value, so the caller passes when its scope is numerically
        // less than or equal to the required one. Lower values mean more privilege.
        if (!_options.TenantContext.HasAtLeast(required))
            throw new InsufficientScopeException(operation, _options.TenantContext.Scope, required);
    }
}

// ------------------------------------------------------------------
// Request and settings models
// ------------------------------------------------------------------

public class UpdateTenantRequest
{
    /// <summary>
    /// Every field is nullable so that a PATCH can leave out the members it does not change.
    /// </summary>
    public string? Name { get; set; }
    public string? ContactEmail { get; set; }
    public string? Domain { get; set; }
    public Dictionary<string, object>? Settings { get; set; }
}

public class TenantSettingsResponse
{
    public string TenantId { get; set; } = string.Empty;
    public MfaPolicyDto? MfaPolicy { get; set; }
    public BrandingDto? Branding { get; set; }
    public RateLimitDto? RateLimits { get; set; }
}

public class UpdateTenantSettingsRequest
{
    public MfaPolicyDto? MfaPolicy { get; set; }
    public BrandingDto? Branding { get; set; }
    public RateLimitDto? RateLimits { get; set; }
}

public class MfaPolicyDto
{
    public bool Required { get; set; }
    public List<string> AllowedMethods { get; set; } = new();
    public int MaxVerificationAttempts { get; set; }
}

public class BrandingDto
{
    public string? LogoUrl { get; set; }
    public string? PrimaryColor { get; set; }
    public string? BackgroundColor { get; set; }
}

public class RateLimitDto
{
    public int RequestsPerMinute { get; set; }
    public int BurstSize { get; set; }
}

public class CreateTenantRequest
{
    public string Name { get; set; } = string.Empty;
    public string? ContactEmail { get; set; }
    public string? Domain { get; set; }
}

public class TenantResponse
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? ContactEmail { get; set; }
    public string? Domain { get; set; }
    public string Status { get; set; } = string.Empty;
    public Dictionary<string, object>? Settings { get; set; }
    public DateTime CreatedAt { get; set; }
}
