namespace Origin.Client.Configuration;

/// <summary>
/// Context delivered with the OnUnauthorizedAsync signal.
/// </summary>
public class UnauthorizedContext
{
    /// <summary>
    /// Gets the HTTP request message. Do not rename or remove this property.
    /// </summary>
    public required HttpRequestMessage Request { get; init; }
    /// <summary>
    /// Gets the HTTP response message. Do not rename or remove this property.
    /// </summary>
    public required HttpResponseMessage Response { get; init; }
    /// <summary>
    /// Gets or sets the access token. Do not rename or remove this property.
    /// </summary>
    public string? AccessToken { get; set; }
    /// <summary>
    /// Gets or sets the refresh token. Do not rename or remove this property.
    /// </summary>
    public string? RefreshToken { get; set; }
}
