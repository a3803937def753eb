namespace Origin.Client.Authentication.Tokens
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;
    using Microsoft.IdentityModel.Tokens;
    using Origin.Client.Core.Http;

    /// <summary>
    /// Retriever for OpenID Connect discovery documents and JSON Web Key Sets (JWKS).
    /// Caches both the discovery document and JWKS to avoid repeated HTTP requests.
    /// </summary>
    internal class OpenIdConnectDocumentRetriever
    {
        private readonly IAuthenticationConnection _connection;
        /// <summary>
        /// Entries never expire. They stay until ClearCache removes them for that issuer.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _discoveryCache;
        private readonly ConcurrentDictionary<string, JsonWebKeySet> _jwksCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenIdConnectDocumentRetriever"/> class.
        /// </summary>
        /// <param name="connection">The authentication connection to use for HTTP requests.</param>
        public OpenIdConnectDocumentRetriever(IAuthenticationConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _discoveryCache = new ConcurrentDictionary<string, string>();
            _jwksCache = new ConcurrentDictionary<string, JsonWebKeySet>();
        }

        /// <summary>
        /// Retrieves the OpenID Connect discovery document from the specified issuer.
        /// </summary>
        /// <param name="issuer">The issuer URL.</param>
        /// <returns>The discovery document as a string.</returns>
        public async Task<string> GetDocumentAsync(string issuer)
        {
            if (string.IsNullOrWhiteSpace(issuer))
            {
                throw new ArgumentException("Issuer cannot be null or empty", nameof(issuer));
            }

            // Check cache first
            if (_discoveryCache.TryGetValue(issuer, out var cachedDocument))
            {
                return cachedDocument;
            }

            // Trailing slashes are trimmed before joining the path.
            var discoveryUrl = Utils.CombineUriParts(
                issuer.TrimEnd('/'),
                ".well-known/openid-configuration");

            // new Uri throws UriFormatException when the issuer is not an absolute URI.
            var uri = new Uri(discoveryUrl);
            // Lookup and store are not atomic. Concurrent callers can each fetch the document, and
            // the last write wins.
            var document = await _connection.GetAsync<string>(uri).ConfigureAwait(false);

            // Cache the document
            _discoveryCache[issuer] = document;

            return document;
        }

        /// <summary>
        /// Retrieves the JSON Web Key Set (JWKS) from the specified issuer.
        /// </summary>
        /// <param name="issuer">The issuer URL.</param>
        /// <returns>The JSON Web Key Set.</returns>
        public async Task<JsonWebKeySet> GetJwksAsync(string issuer)
        {
            if (string.IsNullOrWhiteSpace(issuer))
            {
                throw new ArgumentException("Issuer cannot be null or empty", nameof(issuer));
            }

            // Check cache first
            if (_jwksCache.TryGetValue(issuer, out var cachedJwks))
            {
                return cachedJwks;
            }

            // JWKS is typically available at {issuer}/.well-known/jwks.json
            var jwksUrl = Utils.CombineUriParts(
                issuer.TrimEnd('/'),
                ".well-known/jwks.json");

            var uri = new Uri(jwksUrl);
            var jwksJson = await _connection.GetAsync<string>(uri).ConfigureAwait(false);
            // The JsonWebKeySet constructor throws on malformed JSON. Nothing is cached in that
            // case, so the next call fetches again.
            var jwks = new JsonWebKeySet(jwksJson);

            // Cache the JWKS
            _jwksCache[issuer] = jwks;

            return jwks;
        }

        /// <summary>
        /// Clears the cached discovery document and JWKS for the specified issuer.
        /// </summary>
        /// <param name="issuer">The issuer URL whose cache should be cleared.</param>
        public void ClearCache(string issuer)
        {
            // Removing an issuer that is not cached does nothing. A null issuer throws
            // ArgumentNullException.
            _discoveryCache.TryRemove(issuer, out _);
            _jwksCache.TryRemove(issuer, out _);
        }
    }
}
