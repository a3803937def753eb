using Newtonsoft.Json;

namespace Origin.Client.Contracts;

/// <summary>
/// Token introspection result per RFC 7662 §2.2 plus Origin extensions.
/// </summary>
public sealed class TokenIntrospectionResult
{
    /// <summary>
    /// Indicates whether the token is active (RFC 7662 §2.2 mandatory key). Wire key must be "active". Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("active")]
    public bool Active { get; set; }

    /// <summary>
    /// Token identifier. Wire key must be "token_id" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("token_id")]
    public string? TokenId { get; set; }

    /// <summary>
    /// User identifier. Wire key must be "user_id" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("user_id")]
    public string? UserId { get; set; }

    /// <summary>
    /// Client identifier. Wire key must be "client_id" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("client_id")]
    public string? ClientId { get; set; }

    /// <summary>
    /// Subject identifier. Wire key must be "subject" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("subject")]
    public string? Subject { get; set; }

    /// <summary>
    /// Token issuer. Wire key must be "issuer" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("issuer")]
    public string? Issuer { get; set; }

    /// <summary>
    /// Token audience. Wire key must be "audience" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("audience")]
    public string? Audience { get; set; }

    /// <summary>
    /// Token issued at timestamp. Wire key must be "issued_at" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("issued_at")]
    public DateTime? IssuedAt { get; set; }

    /// <summary>
    /// Token expiration timestamp. Wire key must be "expires_at" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("expires_at")]
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// Token scope. Wire key must be "scope". Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("scope")]
    public string? Scope { get; set; }

    /// <summary>
    /// Token type. Wire key must be "token_type" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("token_type")]
    public string? TokenType { get; set; }

    /// <summary>
    /// Tenant identifier (Origin extension). Wire key must be "tenant_id" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("tenant_id")]
    public string? TenantId { get; set; }

    /// <summary>
    /// Session identifier (Origin extension). Wire key must be "session_id" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("session_id")]
    public string? SessionId { get; set; }

    /// <summary>
    /// Device type (Origin extension). Wire key must be "device_type" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("device_type")]
    public string? DeviceType { get; set; }

    /// <summary>
    /// IP address (Origin extension). Wire key must be "ip_address" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("ip_address")]
    public string? IpAddress { get; set; }

    /// <summary>
    /// Additional claims dictionary. Wire key must be "additional_claims" with snake_case convention. Do not rename to avoid serialization breakage.
    /// </summary>
    [JsonProperty("additional_claims")]
    public Dictionary<string, string> AdditionalClaims { get; set; } = new();
}
