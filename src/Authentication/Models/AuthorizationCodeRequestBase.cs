namespace Origin.Client.Authentication.Models
{
    using Origin.Client.Contracts;

    /// <summary>
    /// Base of the requests that authenticate the client: with a client assertion signed by
    /// <see cref="ClientAssertionSecurityKey"/> when it is set, otherwise with the client secret.
    /// </summary>
    public abstract class ClientAuthenticationRequestBase : IClientAuthentication
    {
        public string ClientId { get; set; } = string.Empty;

        public string? ClientSecret { get; set; }

        public ISecurityKey? ClientAssertionSecurityKey { get; set; }

        /// <summary>
        /// The algorithm of the client assertion; RS256 when not set.
        /// </summary>
        public string? ClientAssertionSecurityKeyAlgorithm { get; set; }
    }

    /// <summary>
    /// Base of the two authorization code token requests.
    /// </summary>
    public abstract class AuthorizationCodeRequestBase : ClientAuthenticationRequestBase
    {
        /// <summary>
        /// Gets or sets the authorization code received from the authorization endpoint.
        /// </summary>
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the redirect URI that was used to obtain the code.
        /// </summary>
        public string RedirectUri { get; set; } = string.Empty;
    }
}
