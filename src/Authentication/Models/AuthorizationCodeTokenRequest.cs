using Newtonsoft.Json;

namespace Origin.Client.Authentication.Models
{
    /// <summary>
    /// OAuth2 token exchange request for authorization code with client secret authentication
    /// </summary>
    public class AuthorizationCodeTokenRequest : AuthorizationCodeRequestBase
    {
    }
}
