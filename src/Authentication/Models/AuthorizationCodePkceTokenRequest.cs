namespace Origin.Client.Authentication.Models
{
    /// <summary>
    /// Request for token exchange using the authorization code with PKCE flow.
    /// Used for native apps and SPAs.
    /// </summary>
    public class AuthorizationCodePkceTokenRequest : AuthorizationCodeRequestBase
    {
        /// <summary>
        /// Gets or sets the code verifier (used in PKCE flow)
        /// </summary>
        public string CodeVerifier { get; set; }
    }
}
