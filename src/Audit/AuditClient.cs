/*
 * Builds GET requests for a tenant's audit entries from the configured base URL and returns either
 * a deserialized page or the raw export body. Both calls share one query builder, so the tenant id
 * and the optional date range are encoded the same way in each. Any non-success status throws
 * before the body is read. The HttpClient and options are injected and kept for the life of the
 * instance.
 */
using System.Net.Http.Json;

using Origin.Client.Configuration;

namespace Origin.Client.Audit;

/// <summary>
/// Client for searching and exporting audit entries.
/// </summary>
public class AuditClient
{
    /// <summary>
    /// Used for both calls as given; this class sets no headers of its own, so any authorization
    /// must already be on the client.
    /// </summary>
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    public AuditClient(HttpClient http, OriginClientOptions options)
    {
        // A null argument throws here, so the methods never check for null themselves.
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>Searches the audit entries of a tenant, optionally filtered by date range.</summary>
    public async Task<PaginatedResponse<AuditEntryResponse>?> SearchAsync(string tenantId,
        int page = 1, int pageSize = 20, DateTime? from = null, DateTime? to = null,
        CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync($"{_options.BaseUrl.TrimEnd('/')}/v1/audit/entries?{Query(tenantId, from, to)}&page={page}&pageSize={Math.Min(pageSize, 100)}",
            cancellationToken);
        // Throws HttpRequestException for a non-2xx status, so a failed search never returns null.
        response.EnsureSuccessStatusCode();
        // Uses the System.Net.Http.Json web defaults: camelCase names that are matched
        // case-insensitively. A JSON body of null yields null.
        return await response.Content.ReadFromJsonAsync<PaginatedResponse<AuditEntryResponse>>(cancellationToken);
    }

    /// <summary>Exports the audit entries of a tenant and returns the exported body.</summary>
    public async Task<string> ExportAsync(string tenantId, DateTime? from = null, DateTime? to = null,
        CancellationToken cancellationToken = default)
    {
        // Uses the same tenant and date filter as the search, with no paging parameters.
        var response = await _http.GetAsync($"{_options.BaseUrl.TrimEnd('/')}/v1/audit/export?{Query(tenantId, from, to)}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
        // The body is returned unparsed, whatever its format.
        return await response.Content.ReadAsStringAsync(cancellationToken);
    }

    private static string Query(string tenantId, DateTime? from, DateTime? to)
    {
        // The tenant id is escaped, so characters such as '&' or '=' cannot split the query.
        var query = $"tenantId={Uri.EscapeDataString(tenantId)}";
        // The round-trip "o" form contains ':' and, for a local DateTime, a "+hh:mm" offset.
        // Escaping keeps '+' from being read as a space. A UTC value ends in "Z", and an
        // Unspecified one has no offset at all.
        if (from.HasValue) query += $"&from={Uri.EscapeDataString(from.Value.ToString("o"))}";
        if (to.HasValue) query += $"&to={Uri.EscapeDataString(to.Value.ToString("o"))}";
        return query;
    }
}

/// <summary>
/// One audit entry.
/// </summary>
public class AuditEntryResponse
{
    public string Id { get; set; } = string.Empty;
    public string TenantId { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, and left null when the entry has no actor. TargetId behaves the same way.
    /// </summary>
    public string? ActorId { get; set; }
    public string? TargetId { get; set; }
    /// <summary>
    /// Read as the server's ISO string. The DateTime Kind follows from whether that string carries
    /// an offset.
    /// </summary>
    public DateTime Timestamp { get; set; }
}
