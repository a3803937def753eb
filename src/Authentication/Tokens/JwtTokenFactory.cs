/*
 * Builds a signed compact JWT for client assertion. The header and payload are each serialized to
 * JSON, encoded as UTF-8 and then as base64url, and joined with a dot. The key signs the bytes of
 * that joined string, and the base64url signature is appended after a second dot.
 */
namespace Origin.Client.Authentication.Tokens
{
    using System;
    using System.Text;
    using Newtonsoft.Json;
    using Origin.Client.Contracts;

    /// <summary>
    /// Factory for creating the client assertion JWT
    /// </summary>
    internal class JwtTokenFactory
    {
        private readonly string _algorithm;
        private readonly ISecurityKey _key;

        /// <summary>
        /// Creates the instance
        /// </summary>
        /// <param name="key">The key to sign the token</param>
        public JwtTokenFactory(ISecurityKey key, string algorithm)
        {
            // A null algorithm falls back to RS256. The same string goes into the header's alg and
            // to SignData, so the header always names the algorithm the key was asked to use.
            _algorithm = algorithm ?? "RS256";
            _key = key ?? throw new ArgumentNullException(nameof(key));
        }

        /// <summary>
        /// Generates the JWT for the client
        /// </summary>
        /// <param name="clientId">The Client ID</param>
        /// <param name="issuer">The issuer</param>
        /// <param name="audience">The target audience</param>
        /// <returns>The JWT as string</returns>
        public string GenerateToken(string clientId, string issuer, string audience)
        {
            var header = new
            {
                alg = _algorithm,
                typ = "JWT",
            };

            var now = DateTimeOffset.UtcNow;
            var payload = new
            {
                iss = issuer,
                sub = clientId,
                aud = audience,
                iat = now.ToUnixTimeSeconds(),
                exp = now.AddMinutes(5).ToUnixTimeSeconds(),
            };

            var headerJson = JsonConvert.SerializeObject(header);
            var payloadJson = JsonConvert.SerializeObject(payload);

            var headerBase64 = Base64UrlEncode(Encoding.UTF8.GetBytes(headerJson));
            var payloadBase64 = Base64UrlEncode(Encoding.UTF8.GetBytes(payloadJson));
            var unsignedToken = $"{headerBase64}.{payloadBase64}";

            var unsignedTokenBytes = Encoding.UTF8.GetBytes(unsignedToken);
            var signature = _key.SignData(unsignedTokenBytes, _algorithm);
            var signatureBase64 = Base64UrlEncode(signature);

            return $"{unsignedToken}.{signatureBase64}";
        }

        /// <summary>
        /// The result is base64url without padding: for example, "ab+/cw==" becomes "ab-_cw".
        /// </summary>
        private static string Base64UrlEncode(byte[] input)
        {
            return Convert.ToBase64String(input)
                .Replace('+', '-')
                .Replace('/', '_')
                .TrimEnd('=');
        }
    }
}
