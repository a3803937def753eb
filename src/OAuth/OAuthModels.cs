namespace Origin.Client.OAuth;

/// <summary>Request to exchange an authorization code for tokens.</summary>
public class ExchangeCodeRequest
{
    public string Code { get; set; } = string.Empty;
    public string RedirectUri { get; set; } = string.Empty;
}

/// <summary>Tokens issued by the token endpoint.</summary>
public class TokenResponse
{
    public string AccessToken { get; set; } = string.Empty;
    public string TokenType { get; set; } = string.Empty;
    public int ExpiresIn { get; set; }
    public string? RefreshToken { get; set; }
    public string? IdToken { get; set; }
    public string? Scope { get; set; }
}

/// <summary>The result of introspecting a token.</summary>
public class IntrospectionResponse
{
    public bool Active { get; set; }
    public string? Subject { get; set; }
    public string? ClientId { get; set; }
    public string? Scope { get; set; }
    public DateTime? ExpiresAt { get; set; }
}
