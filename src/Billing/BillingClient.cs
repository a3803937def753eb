using System.Net.Http.Json;

using Origin.Client.Configuration;

namespace Origin.Client.Billing;

/// <summary>
/// Client for Origin billing and subscription operations.
/// </summary>
public class BillingClient
{
    private readonly HttpClient _http;
    private readonly OriginClientOptions _options;

    /// <summary>
    /// Initializes a new instance of the <see cref="BillingClient"/> class.
    /// </summary>
    public BillingClient(HttpClient http, OriginClientOptions options)
    {
        // Both dependencies are checked here so that every method can use them without null
        // checks.
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>Retrieves all available billing plans.</summary>
    public async Task<List<BillingPlanResponse>?> ListPlansAsync(CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync($"{_options.BaseUrl.TrimEnd('/')}/v1/billing/plans",
            cancellationToken);
        // A non-success status throws HttpRequestException before the body is read, so a null
        // return only comes from a JSON body of null.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<BillingPlanResponse>>(cancellationToken);
    }

    /// <summary>Retrieves a billing plan by identifier.</summary>
    public async Task<BillingPlanResponse?> GetPlanAsync(string planId,
        CancellationToken cancellationToken = default)
    {
        // Identifiers are escaped so that "/" or "?" in an id cannot change the path. A null
        // planId throws from EscapeDataString before any request is sent.
        var response = await _http.GetAsync($"{_options.BaseUrl.TrimEnd('/')}/v1/billing/plans/{Uri.EscapeDataString(planId)}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<BillingPlanResponse>(cancellationToken);
    }

    /// <summary>Retrieves the subscription for a tenant.</summary>
    public async Task<SubscriptionResponse?> GetSubscriptionAsync(string tenantId,
        CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync($"{_options.BaseUrl.TrimEnd('/')}/v1/billing/subscriptions/{Uri.EscapeDataString(tenantId)}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<SubscriptionResponse>(cancellationToken);
    }

    /// <summary>Changes a tenant's subscription plan.</summary>
    public async Task<SubscriptionResponse?> ChangePlanAsync(string tenantId, string newPlanId,
        CancellationToken cancellationToken = default)
    {
        // The body is serialized with System.Net.Http.Json, not Newtonsoft, so JsonProperty
        // attributes on the payload type would not apply here.
        var response = await _http.PostAsJsonAsync(
            $"{_options.BaseUrl.TrimEnd('/')}/v1/billing/subscriptions/{Uri.EscapeDataString(tenantId)}/change-plan",
            new ChangePlanRequest { PlanId = newPlanId }, cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<SubscriptionResponse>(cancellationToken);
    }

    /// <summary>Cancels a tenant's subscription.</summary>
    public async Task CancelSubscriptionAsync(string tenantId, CancellationToken cancellationToken = default)
    {
        var response = await _http.DeleteAsync($"{_options.BaseUrl.TrimEnd('/')}/v1/billing/subscriptions/{Uri.EscapeDataString(tenantId)}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>Lists invoices for a tenant, optionally filtered by date range.</summary>
    public async Task<PaginatedResponse<InvoiceResponse>?> ListInvoicesAsync(string tenantId,
        int page = 1, int pageSize = 20, DateTime? from = null, DateTime? to = null,
        CancellationToken cancellationToken = default)
    {
        // The page size is capped at 100 on the client, so 500 becomes 100. The page number and
        // values of zero or less pass through unchanged.
        var queryParams = $"tenantId={Uri.EscapeDataString(tenantId)}&page={page}&pageSize={Math.Min(pageSize, 100)}";
        // The round-trip format keeps the DateTime Kind: a UTC value ends in "Z", a Local value
        // carries an offset, and an Unspecified value has neither. Values are escaped, so a "+"
        // in an offset reaches the server as "+" and not as a space.
        if (from.HasValue) queryParams += $"&from={Uri.EscapeDataString(from.Value.ToString("o"))}";
        if (to.HasValue) queryParams += $"&to={Uri.EscapeDataString(to.Value.ToString("o"))}";

        var response = await _http.GetAsync($"{_options.BaseUrl.TrimEnd('/')}/v1/billing/invoices?{queryParams}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<PaginatedResponse<InvoiceResponse>>(cancellationToken);
    }

    /// <summary>Retrieves an invoice by identifier.</summary>
    public async Task<InvoiceResponse?> GetInvoiceAsync(string invoiceId, CancellationToken cancellationToken = default)
    {
        var response = await _http.GetAsync($"{_options.BaseUrl.TrimEnd('/')}/v1/billing/invoices/{Uri.EscapeDataString(invoiceId)}",
            cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<InvoiceResponse>(cancellationToken);
    }
}

/// <summary>
/// Change plan request model.
/// </summary>
public class ChangePlanRequest
{
    /// <summary>
    /// Gets or sets the plan identifier. Required. Defaults to an empty string — do not rename or remove this property.
    /// </summary>
    public string PlanId { get; set; } = string.Empty;
}

/// <summary>
/// Invoice line item details.
/// </summary>
public class InvoiceLineItem
{
    /// <summary>
    /// Gets or sets the description. Required. Defaults to an empty string — do not rename or remove this property.
    /// </summary>
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the quantity.
    /// </summary>
    public int Quantity { get; set; }
    /// <summary>
    /// Gets or sets the unit price in USD.
    /// </summary>
    public decimal UnitPriceUsd { get; set; }
    /// <summary>
    /// Gets or sets the total in USD.
    /// </summary>
    public decimal TotalUsd { get; set; }
}

/// <summary>
/// Billing plan details.
/// </summary>
public class BillingPlanResponse
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public decimal PriceUsd { get; set; }
    public int MaxUsers { get; set; }
}

/// <summary>
/// A tenant's subscription.
/// </summary>
public class SubscriptionResponse
{
    public string TenantId { get; set; } = string.Empty;
    public string PlanId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime StartedAt { get; set; }
    public DateTime? CancelledAt { get; set; }
}

/// <summary>
/// Invoice details.
/// </summary>
public class InvoiceResponse
{
    public string Id { get; set; } = string.Empty;
    public string TenantId { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public decimal TotalUsd { get; set; }
    public DateTime IssuedAt { get; set; }
    public List<InvoiceLineItem> LineItems { get; set; } = new();
}
