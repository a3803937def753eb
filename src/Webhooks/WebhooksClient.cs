/*
 * Manages webhook subscriptions and their delivery records through the REST API. Each method joins
 * a path onto the configured base URL and sends it with the shared HttpClient. It throws on any
 * non-success status, then reads the JSON reply into the types declared below. Subscriptions are
 * listed per tenant, created and deleted; deliveries are listed page by page, and a single
 * delivery can be replayed.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Origin.Client.Configuration;

namespace Origin.Client.Webhooks;

/// <summary>
/// Client for managing webhook subscriptions and deliveries.
/// </summary>
public class WebhooksClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    public WebhooksClient(HttpClient http, OriginClientOptions options)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// Lists webhook subscriptions for a tenant.
    /// </summary>
    public async Task<List<WebhookSubscriptionResponse>> ListAsync(
        string tenantId,
        CancellationToken cancellationToken = default)
    {
        // tenantId is interpolated into the query unescaped.
        var response = await _http.GetAsync(
            _options.BaseUrl + $"/v1/webhooks/subscriptions?tenantId={tenantId}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
        
        // Deserialized with System.Text.Json web defaults, so property names are matched
        // case-insensitively and camelCase JSON fills these PascalCase properties.
        var subscriptions = await response.Content.ReadFromJsonAsync<List<WebhookSubscriptionResponse>>(cancellationToken);
        return subscriptions;
    }

    /// <summary>
    /// Creates a new webhook subscription.
    /// </summary>
    public async Task<WebhookSubscriptionResponse> CreateAsync(
        CreateWebhookSubscriptionRequest request,
        CancellationToken cancellationToken = default)
    {
        // If RetryHandler is in the HttpClient pipeline, this POST has no Idempotency-Key header,
        // so it is sent once with no retries.
        var response = await _http.PostAsJsonAsync(
            _options.BaseUrl + "/v1/webhooks/subscriptions",
            request,
            cancellationToken);
        response.EnsureSuccessStatusCode();

        var sub = await response.Content.ReadFromJsonAsync<WebhookSubscriptionResponse>(cancellationToken);
        return sub;
    }

    /// <summary>
    /// Deletes a webhook subscription.
    /// </summary>
    public async Task DeleteAsync(
        string subscriptionId,
        CancellationToken cancellationToken = default)
    {
        // subscriptionId forms a path segment as given; success returns nothing and any body is
        // ignored.
        var response = await _http.DeleteAsync(
            _options.BaseUrl + $"/v1/webhooks/subscriptions/{subscriptionId}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Lists webhook delivery attempts.
    /// </summary>
    public async Task<PaginatedResponse<WebhookDeliveryResponse>> ListDeliveriesAsync(
        string tenantId,
        int page = 1,
        int pageSize = 20,
        string? status = null,
        CancellationToken cancellationToken = default)
    {
        // Same paging rules as the users list: a pageSize above 100 is cut to 100, so 500 becomes
        // 100, and status is appended only when non-empty.
        var query = $"tenantId={tenantId}&page={page}&pageSize={Math.Min(pageSize, 100)}";
        if (!string.IsNullOrEmpty(status))
            query += $"&status={status}";

        var response = await _http.GetAsync(
            _options.BaseUrl + $"/v1/webhooks/deliveries?{query}",
            cancellationToken);
        response.EnsureSuccessStatusCode();

        var deliveries = await response.Content.ReadFromJsonAsync<PaginatedResponse<WebhookDeliveryResponse>>(cancellationToken);
        return deliveries;
    }

    /// <summary>
    /// Replays a failed webhook delivery.
    /// </summary>
    public async Task<WebhookDeliveryResponse> ReplayDeliveryAsync(
        string deliveryId,
        CancellationToken cancellationToken = default)
    {
        // The empty anonymous object serializes to {}, so the replay POST carries a JSON body with
        // no fields. It also has no Idempotency-Key, so RetryHandler, if present, does not retry
        // it.
        var response = await _http.PostAsJsonAsync(
            _options.BaseUrl + $"/v1/webhooks/deliveries/{deliveryId}/replay",
            new { },
            cancellationToken);
        response.EnsureSuccessStatusCode();

        var delivery = await response.Content.ReadFromJsonAsync<WebhookDeliveryResponse>(cancellationToken);
        return delivery;
    }
}

/// <summary>
/// Request to create a webhook subscription.
/// </summary>
public class CreateWebhookSubscriptionRequest
{
    public string TenantId { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    /// <summary>
    /// Events starts as an empty list, so a request whose events are never set sends [] rather than
    /// null.
    /// </summary>
    public List<string> Events { get; set; } = new();
    /// <summary>
    /// Optional; left null when not set, and written as a JSON null under the default settings.
    /// </summary>
    public string? Secret { get; set; }
}

/// <summary>
/// A webhook subscription.
/// </summary>
public class WebhookSubscriptionResponse
{
    public string Id { get; set; } = string.Empty;
    public string TenantId { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public List<string> Events { get; set; } = new();
    public bool Active { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// One delivery of an event to a webhook subscription.
/// </summary>
public class WebhookDeliveryResponse
{
    public string Id { get; set; } = string.Empty;
    public string SubscriptionId { get; set; } = string.Empty;
    public string EventType { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a delivery with no recorded response status deserializes to null rather than 0.
    /// </summary>
    public int? ResponseStatusCode { get; set; }
    public int Attempts { get; set; }
    public DateTime CreatedAt { get; set; }
}
