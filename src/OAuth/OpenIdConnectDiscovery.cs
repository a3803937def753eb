using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable CS8618
#pragma warning disable CS9264 // Non-nullable property is uninitialized

namespace Origin.Client.OAuth;

/// <summary>
/// OpenID Connect Discovery Document
/// </summary>
public class OpenIdConnectDiscovery
{
    /// <summary>
    /// Issuer URL
    /// </summary>
    public string Issuer { get; set; } = string.Empty;
    
    /// <summary>
    /// Authorization endpoint
    /// </summary>
    [JsonPropertyName("authorization_endpoint")]
    public string AuthorizationEndpoint { get; set; } = string.Empty;
    
    /// <summary>
    /// Token endpoint
    /// </summary>
    [JsonPropertyName("token_endpoint")]
    public string TokenEndpoint { get; set; } = string.Empty;
    
    /// <summary>
    /// Userinfo endpoint
    /// </summary>
    [JsonPropertyName("userinfo_endpoint")]
    public string UserinfoEndpoint { get; set; } = string.Empty;
    
    /// <summary>
    /// JWKS URI
    /// </summary>
    [JsonPropertyName("jwks_uri")]
    public string JwksUri { get; set; } = string.Empty;
    
    /// <summary>
    /// Revocation endpoint
    /// </summary>
    [JsonPropertyName("revocation_endpoint")]
    public string RevocationEndpoint { get; set; } = string.Empty;
    
    /// <summary>
    /// Supported scopes
    /// </summary>
    [JsonPropertyName("scopes_supported")]
    public List<string> ScopesSupported { get; set; } = new();
    
    /// <summary>
    /// Supported grant types
    /// </summary>
    [JsonPropertyName("grant_types_supported")]
    public List<string> GrantTypesSupported { get; set; } = new();
}
