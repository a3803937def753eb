using System.Collections.Generic;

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
    public string AuthorizationEndpoint { get; set; } = string.Empty;
    
    /// <summary>
    /// Token endpoint
    /// </summary>
    public string TokenEndpoint { get; set; } = string.Empty;
    
    /// <summary>
    /// Userinfo endpoint
    /// </summary>
    public string UserinfoEndpoint { get; set; } = string.Empty;
    
    /// <summary>
    /// JWKS URI
    /// </summary>
    public string JwksUri { get; set; } = string.Empty;
    
    /// <summary>
    /// Revocation endpoint
    /// </summary>
    public string RevocationEndpoint { get; set; } = string.Empty;
    
    /// <summary>
    /// Supported scopes
    /// </summary>
    public List<string> ScopesSupported { get; set; } = new();
    
    /// <summary>
    /// Supported grant types
    /// </summary>
    public List<string> GrantTypesSupported { get; set; } = new();
}
