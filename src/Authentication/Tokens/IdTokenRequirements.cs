namespace Origin.Client.Authentication.Tokens
{
    using System;

    /// <summary>
    /// Class that holds the requirements for an OpenID id_token
    /// </summary>
    internal class IdTokenRequirements
    {
        /// <summary>
        /// Creates the instance
        /// </summary>
        /// <param name="algorithm">The algorithm to use for validation</param>
        /// <param name="issuer">The issuer</param>
        /// <param name="audience">The Client ID</param>
        /// <param name="leeway">The leeway to use</param>
        /// <param name="nonce">An additional nonce</param>
        /// <param name="organization">The target organization (matches the org_id or org_name in the token)</param>
        public IdTokenRequirements(JwtSignatureAlgorithm algorithm, string issuer, string audience, TimeSpan leeway, string? nonce, string? organization)
        {
            // No argument is checked here. IdTokenValidator rejects every algorithm except RS256,
            // and GetJwksAsync throws when the issuer is null or blank.
            this.Algorithm = algorithm;
            this.Issuer = issuer;
            this.Audience = audience;
            // IdTokenValidator uses this as ClockSkew for the lifetime check. Zero allows no
            // tolerance past exp.
            this.Leeway = leeway;
            // A null or empty nonce turns the nonce check off completely.
            this.Nonce = nonce;
            // A null or empty organization turns the organization check off. A value starting with
            // "org_" is matched against org_id, and any other value against org_name.
            this.Organization = organization;
        }

        /// <summary>
        /// Gets the used JWT signature algorithm
        /// </summary>
        public JwtSignatureAlgorithm Algorithm { get; }

        /// <summary>
        /// Gets the Client audience
        /// </summary>
        public string Audience { get; }

        /// <summary>
        /// Gets the issuer
        /// </summary>
        public string Issuer { get; }

        /// <summary>
        /// Gets the leeway
        /// </summary>
        public TimeSpan Leeway { get; }

        /// <summary>
        /// Gets the optional nonce for additional validation
        /// </summary>
        public string? Nonce { get; }

        /// <summary>
        /// Gets the organization (either org_id or org_name value to match against)
        /// </summary>
        public string? Organization { get; }
    }
}
