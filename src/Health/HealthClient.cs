/*
 * Wraps two health endpoints of the Origin API over a shared HttpClient. Both methods build
 * absolute URLs from the configured BaseUrl, so the client's BaseAddress plays no part in them.
 * PingAsync reduces the outcome to a boolean, while GetStatusAsync deserializes a
 * PlatformStatusResponse with per-component entries keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Origin.Client.Configuration;

namespace Origin.Client.Health;

/// <summary>
/// Client for querying Origin platform health and readiness.
/// </summary>
public class HealthClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    public HealthClient(HttpClient http, OriginClientOptions options)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// Checks basic liveness of the Origin API (GET /health).
    /// Returns true if the server responds successfully, false on a request failure.
    /// </summary>
    public async Task<bool> PingAsync(CancellationToken cancellationToken = default)
    {
        // Any received status answers the call, so a 503 yields false rather than an exception.
        // Only HttpRequestException is caught, so cancellation and timeout exceptions still reach
        // the caller.
        try
        {
            var response = await _http.GetAsync(
                $"{_options.BaseUrl}/health",
                cancellationToken);
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    /// <summary>
    /// Gets detailed platform status and component health information.
    /// </summary>
    public async Task<PlatformStatusResponse> GetStatusAsync(
        CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync(
            $"{_options.BaseUrl}/v1/health/status",
            cancellationToken);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<PlatformStatusResponse>(cancellationToken);
        // A body of JSON null deserializes to null and throws here instead of returning an empty
        // model. Non-success codes have already thrown in EnsureSuccessStatusCode.
        if (result is null)
            throw new InvalidOperationException("Health status response was null.");
        return result;
    }
}

#region Response Models

public class PlatformStatusResponse
{
    public string Status { get; set; } = string.Empty;
    public Dictionary<string, ComponentStatus> Components { get; set; } = new();
    public string Version { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
}

public class ComponentStatus
{
    public string Status { get; set; } = string.Empty;
    public string? Message { get; set; }
    public long? LatencyMs { get; set; }
    public DateTime CheckedAt { get; set; }
}

#endregion
