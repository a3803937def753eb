/*
 * Validates an OpenID id_token and throws SecurityTokenException on the first failed check. It
 * first rejects an empty token or a requirement other than RS256. It then gets the issuer's key
 * set through the retriever, which caches it per issuer, and keeps only the RSA keys.
 * JsonWebTokenHandler checks the signature, issuer, audience and lifetime, allowing the
 * requirement's leeway as clock skew. Last come the optional nonce and organization claim checks.
 * The clientSecret argument plays no part in any of these steps.
 */
namespace Origin.Client.Authentication.Tokens
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.IdentityModel.JsonWebTokens;
    using Microsoft.IdentityModel.Tokens;

    /// <summary>
    /// Class that is used to validate an OpenID id_token
    /// </summary>
    internal class IdTokenValidator
    {
        private readonly OpenIdConnectDocumentRetriever _retriever;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdTokenValidator"/> class.
        /// </summary>
        /// <param name="retriever">The retriever for OIDC metadata.</param>
        public IdTokenValidator(OpenIdConnectDocumentRetriever retriever)
        {
            // Failing here at construction means Assert never has to handle a missing retriever.
            _retriever = retriever ?? throw new ArgumentNullException(nameof(retriever));
        }

        /// <summary>
        /// Asserts the requirements for the token
        /// </summary>
        /// <param name="requirements">The requirements</param>
        /// <param name="idToken">The id_token</param>
        /// <param name="clientSecret">The secret that was used to sign the token</param>
        /// <returns>Returns when all requirements are met, otherwise throws a <see cref="SecurityTokenException"/></returns>
        public async Task Assert(IdTokenRequirements requirements, string idToken, string? clientSecret)
        {
            if (string.IsNullOrWhiteSpace(idToken))
            {
                throw new SecurityTokenException("ID token is missing or empty");
            }

            // This is checked before the key set is fetched, so an unsupported algorithm never
            // causes a network request.
            if (requirements.Algorithm != JwtSignatureAlgorithm.RS256)
            {
                throw new SecurityTokenException($"Unsupported signature algorithm: {requirements.Algorithm}. Only RS256 is supported.");
            }

            // Retrieve the JWKS from the issuer
            var jwks = await _retriever.GetJwksAsync(requirements.Issuer).ConfigureAwait(false);

            // Filter JWKS to only include RSA keys
            var rsaKeys = jwks.Keys
                .Where(k => string.Equals(k.Kty, JsonWebAlgorithmsKeyTypes.RSA, StringComparison.OrdinalIgnoreCase))
                .Cast<SecurityKey>()
                .ToList();

            // A key set that holds only non-RSA keys would leave the handler with no keys to try,
            // so it is rejected here with a clear message.
            if (rsaKeys.Count == 0)
            {
                throw new SecurityTokenException("No RSA signing keys found in the JWKS");
            }

            // Set up validation parameters
            var validationParameters = new TokenValidationParameters
            {
                ValidIssuer = requirements.Issuer,
                ValidAudiences = new[] { requirements.Audience },
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                RequireSignedTokens = true,
                RequireExpirationTime = true,
                ClockSkew = requirements.Leeway,
                IssuerSigningKeys = rsaKeys,
                ValidAlgorithms = new[] { SecurityAlgorithms.RsaSha256 }
            };

            var handler = new JsonWebTokenHandler();

            TokenValidationResult validationResult;
            // Anything the handler throws is wrapped, so callers only ever need to catch
            // SecurityTokenException; the original is kept as the inner exception.
            try
            {
                // Validate the token
                validationResult = await handler.ValidateTokenAsync(idToken, validationParameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new SecurityTokenException($"Token validation failed: {ex.Message}", ex);
            }

            // Most validation failures come back as IsValid being false rather than as an
            // exception; the handler's message is used when one is present.
            if (!validationResult.IsValid)
            {
                throw new SecurityTokenException(validationResult.Exception?.Message ?? "Token validation failed", validationResult.Exception);
            }

            // Validate nonce if required
            if (!string.IsNullOrEmpty(requirements.Nonce))
            {
                // If there is no claims identity or no nonce claim, tokenNonce is null and so
                // never equals the required, non-empty nonce; that case throws.
                var tokenNonce = validationResult.ClaimsIdentity?.FindFirst("nonce")?.Value;
                if (tokenNonce != requirements.Nonce)
                {
                    throw new SecurityTokenException("Nonce mismatch");
                }
            }

            // Validate organization if required
            if (!string.IsNullOrEmpty(requirements.Organization))
            {
                var claimsIdentity = validationResult.ClaimsIdentity;

                // The value's form decides the claim. For example, "org_abc" must equal the org_id
                // claim exactly, with case counting, while "Acme" matches an org_name of "acme"
                // because that comparison ignores case.
                if (requirements.Organization.StartsWith("org_"))
                {
                    var tokenOrgId = claimsIdentity?.FindFirst("org_id")?.Value;
                    if (tokenOrgId != requirements.Organization)
                    {
                        throw new SecurityTokenException("Organization ID mismatch");
                    }
                }
                else
                {
                    var tokenOrgName = claimsIdentity?.FindFirst("org_name")?.Value;
                    // A missing or blank org_name always fails, even before the value is compared.
                    if (string.IsNullOrWhiteSpace(tokenOrgName) || !tokenOrgName.Equals(requirements.Organization, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new SecurityTokenException("Organization name mismatch");
                    }
                }
            }
        }
    }
}
