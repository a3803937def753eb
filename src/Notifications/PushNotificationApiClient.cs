/*
 * Implements IPushNotificationApiClient as thin REST calls for push configuration, MFA push
 * devices, notification sending and delivery statistics. Every method sends a path relative to the
 * HttpClient's BaseAddress and checks the status with EnsureSuccessStatusCode. Where a result is
 * expected, it deserializes the JSON and throws InvalidOperationException if the body is JSON
 * null. Methods taking a tenantId append it as a query parameter only when it is non-null. The
 * HttpClient in use is released through Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Origin.Client.Contracts;

namespace Origin.Client.Notifications;

/// <summary>
/// Push notification API client implementation
/// </summary>
public class PushNotificationApiClient : IPushNotificationApiClient, IDisposable
{
    /// <summary>
    /// Set once Dispose(bool) has run, so repeated Dispose calls do nothing.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Constructs a new PushNotificationApiClient
    /// </summary>
    /// <param name="baseUri">Base URI for the API</param>
    /// <param name="httpClient">HTTP client (optional)</param>
    public PushNotificationApiClient(Uri baseUri, HttpClient? httpClient = null)
    {
        // When no client is supplied, a new one gets baseUri as its BaseAddress. A supplied client
        // is used as is, so its own BaseAddress decides where the relative paths go and BaseUri is
        // only recorded.
        HttpClient = httpClient ?? new HttpClient { BaseAddress = baseUri };
        BaseUri = baseUri ?? throw new ArgumentNullException(nameof(baseUri));
    }

    /// <summary>
    /// Gets the HTTP client
    /// </summary>
    private HttpClient HttpClient { get; }

    /// <summary>
    /// Base URI for the API
    /// </summary>
    public Uri BaseUri { get; }

    /// <summary>
    /// Gets push notification configuration
    /// </summary>
    public async Task<PushConfigResponse> GetConfigAsync(string? tenantId = null, CancellationToken ct = default)
    {
        // Relative paths resolve against BaseAddress by standard Uri rules: with a base path
        // ending in /api/ this becomes /api/push/config?tenantId=t1, while a base path ending in
        // /api without the slash has that last segment replaced. A null tenantId leaves the query
        // off, but an empty string still adds ?tenantId=.
        var url = $"push/config{(tenantId != null ? $"?tenantId={tenantId}" : "")}";
        var response = await HttpClient.GetAsync(url, ct);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<PushConfigResponse>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Creates a new push notification configuration
    /// </summary>
    public async Task<PushConfigResponse> CreateConfigAsync(CreatePushConfigRequest request, string? tenantId = null, CancellationToken ct = default)
    {
        var url = $"push/config{(tenantId != null ? $"?tenantId={tenantId}" : "")}";
        // Uses the same URL rule as GetConfigAsync. The request object is serialized with the web
        // JSON defaults, so property names go out in camelCase.
        var response = await HttpClient.PostAsJsonAsync(url, request, ct);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<PushConfigResponse>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Updates an existing push notification configuration
    /// </summary>
    public async Task<PushConfigResponse> UpdateConfigAsync(string id, UpdatePushConfigRequest request, CancellationToken ct = default)
    {
        // Unlike the create call, update addresses the configuration by id in the path and takes
        // no tenantId.
        var response = await HttpClient.PutAsJsonAsync($"push/config/{id}", request, ct);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<PushConfigResponse>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Tests a push notification configuration
    /// </summary>
    public async Task<PushNotificationResponse> TestConfigAsync(string id, CancellationToken ct = default)
    {
        // Null content sends the POST with no body; the test result comes back as a
        // PushNotificationResponse.
        var response = await HttpClient.PostAsync($"push/config/{id}/test", null, ct);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<PushNotificationResponse>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Deletes a push notification configuration
    /// </summary>
    public async Task DeleteConfigAsync(string id, CancellationToken ct = default)
    {
        var response = await HttpClient.DeleteAsync($"push/config/{id}", ct);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Registers an MFA push device
    /// </summary>
    public async Task<DeviceResponse> RegisterDeviceAsync(RegisterDeviceRequest request, string? tenantId = null, CancellationToken ct = default)
    {
        // Registration carries the tenant in the query, while the lookups, token update and
        // removal by id below take none.
        var url = $"mfa/devices/register{(tenantId != null ? $"?tenantId={tenantId}" : "")}";
        var response = await HttpClient.PostAsJsonAsync(url, request, ct);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<DeviceResponse>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Gets list of registered MFA devices
    /// </summary>
    public async Task<List<DeviceResponse>> GetDevicesAsync(string? tenantId = null, CancellationToken ct = default)
    {
        var url = $"mfa/devices{(tenantId != null ? $"?tenantId={tenantId}" : "")}";
        var response = await HttpClient.GetAsync(url, ct);
        response.EnsureSuccessStatusCode();
        // An empty JSON array yields an empty list; only a JSON null body throws.
        return await response.Content.ReadFromJsonAsync<List<DeviceResponse>>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Gets a specific MFA device by ID
    /// </summary>
    public async Task<DeviceResponse> GetDeviceAsync(string id, CancellationToken ct = default)
    {
        var response = await HttpClient.GetAsync($"mfa/devices/{id}", ct);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<DeviceResponse>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Unregisters an MFA device
    /// </summary>
    public async Task UnregisterDeviceAsync(string id, CancellationToken ct = default)
    {
        var response = await HttpClient.DeleteAsync($"mfa/devices/{id}", ct);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Updates a device token (for token refresh scenarios)
    /// </summary>
    public async Task<DeviceResponse> UpdateDeviceTokenAsync(string id, string newToken, CancellationToken ct = default)
    {
        // The anonymous object serializes as a camelCase token property under the web defaults, so
        // the new device token travels in the PUT body rather than the URL.
        var request = new
        {
            Token = newToken
        };
        var response = await HttpClient.PutAsJsonAsync($"mfa/devices/{id}/token", request, ct);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<DeviceResponse>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Sends a test push notification
    /// </summary>
    public async Task<PushNotificationResponse> SendNotificationAsync(SendPushNotificationRequest request, string? tenantId = null, CancellationToken ct = default)
    {
        var url = $"push/notifications/send{(tenantId != null ? $"?tenantId={tenantId}" : "")}";
        var response = await HttpClient.PostAsJsonAsync(url, request, ct);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<PushNotificationResponse>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Gets delivery statistics
    /// </summary>
    public async Task<Dictionary<DeliveryStatus, long>> GetDeliveryStatsAsync(string? tenantId = null, DateTime? startDate = null, DateTime? endDate = null, CancellationToken ct = default)
    {
        // Each filter is added only when present, and the filters are joined with &. With tenantId
        // t1 and only a start date, the URL ends in stats?tenantId=t1&startDate=...; with no
        // filters, no question mark is added.
        var query = new List<string>();
        if (tenantId != null) query.Add($"tenantId={tenantId}");
        // The custom format writes to seconds precision and appends a literal Z. The DateTime is
        // not converted to UTC first, so its Kind is not consulted.
        if (startDate.HasValue) query.Add($"startDate={startDate.Value:yyyy-MM-ddTHH:mm:ssZ}");
        if (endDate.HasValue) query.Add($"endDate={endDate.Value:yyyy-MM-ddTHH:mm:ssZ}");

        var url = $"push/notifications/stats{(query.Any() ? "?" + string.Join("&", query) : "")}";
        var response = await HttpClient.GetAsync(url, ct);
        response.EnsureSuccessStatusCode();
        // Keys arrive as JSON property names and are read as DeliveryStatus values; the counts are
        // 64-bit.
        return await response.Content.ReadFromJsonAsync<Dictionary<DeliveryStatus, long>>(ct)
               ?? throw new InvalidOperationException("Failed to deserialize response");
    }

    /// <summary>
    /// Disposes the client
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Follows the standard dispose pattern: disposing is true when called from Dispose(), and the
    /// HttpClient is released only on that path. Subclasses can override this to release their own
    /// resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;
        if (disposing)
        {
            HttpClient?.Dispose();
        }
        _disposed = true;
    }
}
